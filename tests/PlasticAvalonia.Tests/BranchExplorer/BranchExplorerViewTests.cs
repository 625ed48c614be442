using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using Xunit;

using Codice.Client.BaseCommands.BranchExplorer;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class BranchExplorerViewTests
    {
        [AvaloniaFact]
        public void TheSidebarViewDrawsTheRepositoryAndMovesTheSelectionWithKeysAndZoom()
        {
            using (BranchExplorerWindow brex = new BranchExplorerWindow())
            {
                Canvas canvas = brex.Viewer.GetVisualDescendants().OfType<BrExCanvas>().Single();
                Assert.Equal(5, canvas.Children.OfType<ChangesetShape>().Count());
                Assert.Equal(3, canvas.Children.OfType<BranchCaptionShape>().Count());
                Assert.Single(canvas.Children.OfType<MergeLinkShape>());
                Assert.Empty(brex.Messages);

                // the workspace's changeset is selected on the first load
                ChangesetDrawInfo home = (ChangesetDrawInfo)brex.Viewer.Selection.GetSingleSelectedObject();
                Assert.Equal("4", home.Caption);

                brex.Viewer.ScrollViewer.Focus();
                brex.Window.KeyPress(Key.Left, RawInputModifiers.None, PhysicalKey.ArrowLeft, null);
                brex.Window.KeyPress(Key.Down, RawInputModifiers.None, PhysicalKey.ArrowDown, null);
                DialogDriver.RunPendingWork();
                Assert.Equal("/main/task",
                    ((ChangesetDrawInfo)brex.Viewer.Selection.GetSingleSelectedObject()).Branch.Caption);

                double zoom = brex.Viewer.Zoom.ZoomLevel;
                DialogDriver.Click(brex.Viewer.ZoomOutButton);
                Assert.True(brex.Viewer.Zoom.ZoomLevel < zoom);
                Assert.Equal(5, canvas.Children.OfType<ChangesetShape>().Count());
            }
        }
    }
}
