/*
 * Works below the view: the layout comes straight from Plastic.API for the three-branch
 * repository, and VirtualCanvasFiller draws it on a VirtualCanvas shown in a 1200 by 800 window.
 * The asserts cover branch rows, the left-to-right order of changesets, the home changeset, the
 * empty branch and the merge link. They also cover the FindDrawInfo keyboard moves and zooming.
 */
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Xunit;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Zoom;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class DiagramTests
    {
        [AvaloniaFact]
        public void BranchesGetARowEachAndTheirChangesetsAreDrawnInDateOrderWithTheWorkspaceAsHome()
        {
            using (TempHome home = new TempHome())
            {
                BranchExplorerRepository repository = new BranchExplorerRepository(home);
                WorkspaceUIConfiguration config = WorkspaceUIConfiguration.Get(repository.WkInfo);

                BrExTree tree;
                // The tree given back here is needed by the ColorProvider below.
                BrExLayout layout = Plastic.API.GetBranchExplorerLayout(
                    repository.WkInfo, repository.RepSpec, null, config.DisplayOptions,
                    WorkingObjectInfo.Calculate(repository.WkInfo), out tree);

                VirtualCanvas canvas = new VirtualCanvas(
                    new ScaleTransform(), new TranslateTransform(), null, null);
                Window window = new Window { Width = 1200, Height = 800, Content = canvas };
                window.Show();

                VirtualCanvasFiller.Fill(canvas, layout, config,
                    new ColorProvider(repository.RepSpec, repository.WkInfo, tree), null);

                Assert.Equal(new[] { "/main", "/main/task", "/main/fix" },
                    layout.BranchDraws.OrderBy(b => b.Row).Select(b => b.Caption));
                // Sorting the shapes by their left edge gives changesets 0 to 4 in check-in order.
                Assert.Equal(new[] { "0", "1", "2", "3", "4" },
                    canvas.ContentCanvas.GetChangesetShapes()
                        .OrderBy(s => Canvas.GetLeft(s)).Select(s => s.ChangesetDraw.Caption));

                // Home is the workspace's changeset, 4 on /main.
                ChangesetDrawInfo home4 = (ChangesetDrawInfo)FindDrawInfo.GetHomeDrawInfo(
                    layout.ChangesetDraws, layout.BranchDraws);
                Assert.Equal("4", home4.Caption);
                Assert.Equal("/main", home4.Branch.Caption);

                BranchDrawInfo fix = layout.BranchDraws.Single(b => b.Caption == "/main/fix");
                // /main/fix has no changesets, yet keeps its base at changeset 1.
                Assert.True(fix.IsEmpty());
                Assert.Equal("1", fix.BaseChangeset.Caption);

                LinkDrawInfo merge = layout.MergeLinkDraws.Single();
                Assert.Equal("3", merge.SourceChangeset.Caption);
                // The link's destination is the very draw info found as home, not an equal copy.
                Assert.Same(home4, merge.DestinationChangeset);

                // keyboard navigation: left along the branch, down to the next branch
                ObjectDrawInfo left = FindDrawInfo.GetObjectOnLeft(home4, layout, false, false, false);
                Assert.Equal("1", ((ChangesetDrawInfo)left).Caption);
                // Down from 1 lands on the /main/task changeset below it.
                Assert.Equal("/main/task", ((ChangesetDrawInfo)FindDrawInfo.GetObjectOnBottom(left, layout)).Branch.Caption);

                // zooming out realizes the same shapes at half the size
                BrExZoom zoom = new BrExZoom(repository.WkInfo, new ScrollViewer(),
                    (ScaleTransform)((TransformGroup)canvas.ContentCanvas.RenderTransform).Children[0],
                    (TranslateTransform)((TransformGroup)canvas.ContentCanvas.RenderTransform).Children[1],
                    canvas.ContentCanvas);
                zoom.ZoomOut();
                zoom.ZoomOut();
                // Two steps out give 1/1.44, about 0.694, compared to three decimals.
                Assert.Equal(1 / 1.44, zoom.ZoomLevel, 3);
                // All five shapes are still realized after zooming.
                Assert.Equal(5, canvas.ContentCanvas.GetChangesetShapes().Count);
            }
        }
    }
}
