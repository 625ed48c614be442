/*
 * Exercises branch-explorer search and selection on a virtual canvas filled from the repository
 * layout, and checks both carry over when the canvas is filled again. BranchExplorerSearch reads
 * the canvas children through a delegate and reports each step to a recording navigator. The
 * selection reports to a focus listener whose observer captures the delayed focus change. After a
 * second Fill, SearchAndSelectionUpdater.Update rebinds the current search result and the selected
 * shape to the canvas's new children. Navigator and FocusObserver only record what they receive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Xunit;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Search;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class SearchTests
    {
        [AvaloniaFact]
        public void BranchSearchStepsThroughItsMatchesTheSelectionReachesTheDetailsAndBothSurviveARefill()
        {
            using (TempHome home = new TempHome())
            {
                BranchExplorerRepository repository = new BranchExplorerRepository(home);
                WorkspaceUIConfiguration config = WorkspaceUIConfiguration.Get(repository.WkInfo);

                VirtualCanvas canvas = new VirtualCanvas(
                    new ScaleTransform(), new TranslateTransform(), null, null);
                new Window { Width = 1200, Height = 800, Content = canvas }.Show();
                Fill(canvas, repository, config);

                Navigator navigator = new Navigator();
                BranchExplorerSearch search = new BranchExplorerSearch(
                    navigator, () => canvas.VirtualChildren);
                search.SetWorkspaceUIConfiguration(config);
                BranchExplorerFocusListener focusListener = new BranchExplorerFocusListener();
                FocusObserver observer = new FocusObserver();
                focusListener.AddFocusedObjectObserver(observer);
                BranchExplorerSelection selection = new BranchExplorerSelection(focusListener);

                // The first call with this text reports a change and searches; repeating the
                // identical text must report no change.
                Assert.True(search.FindItemsIfChanged("br:/main/"));
                Assert.False(search.FindItemsIfChanged("br:/main/"));
                // The pattern matches the two /main child branches: first focuses /main/fix, next
                // moves to /main/task, and a second next wraps back to /main/fix, leaving
                // CurrentSearchIndex at 1 of 2, so the index counts from one.
                search.FocusFirstSearchResult();
                search.FocusNextSearchResult();
                search.FocusNextSearchResult();

                Assert.Equal(new[] { "/main/fix", "/main/task", "/main/fix" }, navigator.Captions);
                Assert.Equal(1, search.CurrentSearchIndex);
                Assert.Equal(2, search.TotalSearchResults);

                selection.SelectShape((VirtualShape)FindChangeset(canvas, "3"), false);

                // the details follow the selection once it settles
                Dispatcher.UIThread.MainLoop(new CancellationTokenSource(500).Token);
                // Focused is set only by DelayedFocusedObjectChanged, which the listener calls
                // after the dispatcher loop above has run.
                Assert.Equal("3", ((ChangesetDrawInfo)observer.Focused).Caption);

                // Refilling replaces the canvas's children; Update then maps the search's current
                // result and the selected shape onto the matching new children, which the Same
                // assertion below checks.
                Fill(canvas, repository, config);
                SearchAndSelectionUpdater.Update(search, selection, () => canvas.VirtualChildren);

                Assert.Equal("/main/fix", ((BranchDrawInfo)search.GetCurrentSearchResult().DrawInfo).Caption);
                Assert.Same(FindChangeset(canvas, "3"), selection.GetSelectedShapes().Single());
                Assert.True(selection.GetSelectedShapes().Single().IsSelected);
            }
        }

        /// <summary>
        /// Builds the layout with no filters and the workspace's display options, then fills the
        /// canvas with shapes coloured by a fresh ColorProvider; called twice by the test to
        /// refill.
        /// </summary>
        static void Fill(
            VirtualCanvas canvas, BranchExplorerRepository repository, WorkspaceUIConfiguration config)
        {
            BrExTree tree;
            BrExLayout layout = Plastic.API.GetBranchExplorerLayout(
                repository.WkInfo, repository.RepSpec, null, config.DisplayOptions,
                WorkingObjectInfo.Calculate(repository.WkInfo), out tree);

            VirtualCanvasFiller.Fill(canvas, layout, config,
                new ColorProvider(repository.RepSpec, repository.WkInfo, tree), null);
        }

        /// <summary>
        /// Returns the one changeset shape with the given caption; Single throws if there is none
        /// or more than one, and the casts assume every child is a VirtualShape.
        /// </summary>
        static IVirtualChild FindChangeset(VirtualCanvas canvas, string caption)
        {
            return canvas.VirtualChildren.Single(s =>
                ((VirtualShape)s).ShapeType == ShapeType.Changeset &&
                ((ChangesetDrawInfo)((VirtualShape)s).DrawInfo).Caption == caption);
        }

        /// <summary>
        /// Records the caption of each shape the search navigates to, in call order, which the test
        /// compares with the expected sequence.
        /// </summary>
        class Navigator : BranchExplorerSearch.IBrExNavigate
        {
            internal List<string> Captions = new List<string>();

            public void NavigateToShape(IVirtualShape shape, bool animate)
            {
                Captions.Add(((CaptionedObjectDrawInfo)((VirtualShape)shape).DrawInfo).Caption);
            }
        }

        /// <summary>
        /// Keeps only the last object the focus listener reported.
        /// </summary>
        class FocusObserver : IFocusedObjectObserver
        {
            internal ObjectDrawInfo Focused;

            public void DelayedFocusedObjectChanged(ObjectDrawInfo focusedObject)
            {
                Focused = focusedObject;
            }
        }
    }
}
