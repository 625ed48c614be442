/*
 * Checks that the virtual canvas creates visuals only for changesets inside the viewport and swaps
 * them as it scrolls. The repository's main branch gets 40 extra changesets after changeset 0, and
 * the tree is laid out with no workspace. The canvas sits in a 600x400 window whose ScrollViewer
 * wraps a VirtualCanvasScroll built on the same transforms. After filling and running pending UI
 * jobs, the realized changeset captions are compared at the start and again after scrolling to the
 * far right.
 */
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Xunit;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class VirtualizationTests
    {
        [AvaloniaFact]
        public void OnlyChangesetsInViewGetAVisualAndScrollingToTheEndSwapsThem()
        {
            using (new TempHome())
            {
                RepositorySpec repSpec = StandInServer.Store.CreateRepository(TempHome.SERVER, "code").GetRepSpec();
                StandInServer.Store.Update(repSpec, data =>
                {
                    BranchInfo main = data.Branches[0];
                    // Each new changeset takes the next changeset id, names the previous one as
                    // parent (0 for the first), and is one minute later than the one before, so
                    // they form a line from 0 to 40.
                    for (int i = 1; i <= 40; i++)
                    {
                        data.Changesets.Add(new ChangesetInfo
                        {
                            Id = data.NewObjectId(), GUID = Guid.NewGuid(), ChangesetId = data.NextChangesetId++,
                            BranchId = main.Id, ParentId = i - 1, Owner = new SEID("alice"),
                            UtcTimeStamp = DateTime.UtcNow.AddMinutes(i)
                        });
                    }
                    return main;
                });

                WorkspaceUIConfiguration config = new WorkspaceUIConfiguration();
                BrExTree tree;
                BrExLayout layout = Plastic.API.GetBranchExplorerLayout(
                    null, repSpec, null, config.DisplayOptions, WorkingObjectInfo.Empty, out tree);

                ScaleTransform scale = new ScaleTransform();
                TranslateTransform translate = new TranslateTransform();
                VirtualCanvas canvas = new VirtualCanvas(scale, translate, null, null);
                // The scroll control takes the same scale and translate transform instances as the
                // canvas.
                VirtualCanvasScroll scroll = new VirtualCanvasScroll(scale, translate, canvas);
                ScrollViewer scrollViewer = new ScrollViewer
                {
                    Content = scroll,
                    HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Visible
                };
                new Window { Width = 600, Height = 400, Content = scrollViewer }.Show();

                VirtualCanvasFiller.Fill(canvas, layout, config,
                    new ColorProvider(repSpec, null, tree), null);
                // Realizing visuals happens in queued UI jobs, so they are run before the canvas
                // is read.
                Dispatcher.UIThread.RunJobs();

                Assert.Contains("0", Realized(canvas));
                Assert.DoesNotContain("40", Realized(canvas));
                // Fewer than 20 of the 41 changesets have a visual, so most of the line stays
                // virtual.
                Assert.True(Realized(canvas).Count < 20);

                // Setting the offset to the full extent width scrolls as far right as the viewer
                // allows, bringing the last changeset into view.
                scrollViewer.Offset = new Vector(scrollViewer.Extent.Width, 0);
                Dispatcher.UIThread.RunJobs();

                Assert.Contains("40", Realized(canvas));
                Assert.DoesNotContain("0", Realized(canvas));
            }
        }

        /// <summary>
        /// Captions of the changeset shapes that exist in the content canvas right now, that is,
        /// the realized ones.
        /// </summary>
        static System.Collections.Generic.List<string> Realized(VirtualCanvas canvas)
        {
            return canvas.ContentCanvas.GetChangesetShapes().Select(s => s.ChangesetDraw.Caption).ToList();
        }
    }
}
