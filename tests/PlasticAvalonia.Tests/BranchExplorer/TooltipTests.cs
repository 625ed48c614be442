/*
 * Checks changeset tooltips in two ways. The first test builds a ShapeTooltip directly from a
 * shape's tooltip info. It fills a canvas from the layout, takes the changeset draw's Visual, and
 * feeds GetShapeTooltipInfo.ForShape into the tooltip. The second test hovers a changeset in a
 * full branch explorer window. It pumps the UI loop until the popup's delay has passed and the
 * popup holds a ShapeTooltip, then compares screen positions to check the popup sits next to and
 * below the shape.
 */
using System.Linq;
using System.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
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
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class TooltipTests
    {
        [AvaloniaFact]
        public void AChangesetTooltipShowsItsBranchOwnerAndComment()
        {
            using (TempHome home = new TempHome())
            {
                BranchExplorerRepository repository = new BranchExplorerRepository(home);
                WorkspaceUIConfiguration config = WorkspaceUIConfiguration.Get(repository.WkInfo);

                BrExTree tree;
                BrExLayout layout = Plastic.API.GetBranchExplorerLayout(
                    repository.WkInfo, repository.RepSpec, null, config.DisplayOptions,
                    WorkingObjectInfo.Calculate(repository.WkInfo), out tree);
                VirtualCanvas canvas = new VirtualCanvas(
                    new ScaleTransform(), new TranslateTransform(), null, null);
                VirtualCanvasFiller.Fill(canvas, layout, config,
                    new ColorProvider(repository.RepSpec, repository.WkInfo, tree), null);

                // Single throws unless exactly one changeset draw has caption 3; its Visual is
                // cast to VirtualShape because ForShape takes a shape.
                VirtualShape changeset = (VirtualShape)layout.ChangesetDraws.Single(c => c.Caption == "3").Visual;

                ShapeTooltip tooltip = new ShapeTooltip();
                tooltip.SetInfo(GetShapeTooltipInfo.ForShape(changeset));
                new Window { Content = tooltip }.Show();

                Assert.Equal("three", tooltip.Comments.Text);
                // Contains rather than Equal, because the branch and details lines hold more text
                // than the bare branch name and owner.
                Assert.Contains("/main/task", tooltip.Branch.Text);
                Assert.Contains("alice", tooltip.Details.Text);
            }
        }

        [AvaloniaFact]
        public void HoveringAChangesetInTheViewOpensItsTooltipByIt()
        {
            using (BranchExplorerWindow brex = new BranchExplorerWindow())
            {
                ChangesetShape changeset = brex.Viewer.GetVisualDescendants().OfType<ChangesetShape>()
                    .Single(s => s.ChangesetDraw.Caption == "3");
                // The point (15, 15) inside the shape is converted to window coordinates, since
                // MouseMove takes a position relative to the window.
                brex.Window.MouseMove(changeset.TranslatePoint(new Point(15, 15), brex.Window).Value);

                // The popup is a logical child of the hovered shape; Single fails if the shape has
                // none or several.
                BrExShapeTooltipPopup popup = changeset.GetLogicalChildren().OfType<BrExShapeTooltipPopup>().Single();
                // the popup's delays run on the UI thread's timers
                DialogDriver.WaitFor(() =>
                {
                    // Each poll runs the UI loop for 50 ms so the popup's delay timers can fire
                    // between checks.
                    Dispatcher.UIThread.MainLoop(new CancellationTokenSource(50).Token);
                    // Being open is not enough: the wait lasts until the popup's content is the
                    // ShapeTooltip.
                    return popup.IsOpen && popup.Content.Content is ShapeTooltip;
                });

                Assert.Equal("three", popup.ShapeTooltip.Comments.Text);
                PixelPoint at = popup.Child.PointToScreen(new Point(0, 0));
                PixelPoint shape = changeset.PointToScreen(new Point(0, 0));
                // The popup's top-left must be within 50 px left or right of the shape's and 0 to
                // 60 px below it; a popup 20 px right and 30 px down passes, one 10 px above
                // fails.
                Assert.InRange(at.X - shape.X, -50, 50);
                Assert.InRange(at.Y - shape.Y, 0, 60);
            }
        }
    }
}
