/*
 * Drives the workspace window's branch explorer through BranchExplorerWindow. Each test opens it
 * on the three-branch repository and acts through the controls: keys, buttons, the search box,
 * filter switches, a context menu and the options window. It then checks the diagram, the
 * selection, the saved configuration or the workspace. After each action
 * DialogDriver.RunPendingWork, WaitFor or WaitForLoad lets queued UI work and reloads finish
 * before the asserts. The Home collection keeps these tests from running in parallel with the
 * other tests in that collection.
 */
using System.Linq;
using System.Reflection;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Media.TextFormatting;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Xunit;

using Codice.Client.BaseCommands.BranchExplorer;

using PlasticGui.WorkspaceWindow.Configuration;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options;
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
                // Changesets 0 to 4, the three branches and the one merge link of the repository,
                // with no message shown.
                Assert.Equal(5, canvas.Children.OfType<ChangesetShape>().Count());
                Assert.Equal(3, canvas.Children.OfType<BranchCaptionShape>().Count());
                Assert.Single(canvas.Children.OfType<MergeLinkShape>());
                Assert.Empty(brex.Messages);

                // the workspace's changeset is selected on the first load
                ChangesetDrawInfo home = (ChangesetDrawInfo)brex.Viewer.Selection.GetSingleSelectedObject();
                Assert.Equal("4", home.Caption);

                // Focus on the scroll viewer lets the key presses reach the viewer.
                brex.Viewer.ScrollViewer.Focus();
                // Left from 4 moves along /main to 1, then Down moves to the /main/task changeset
                // below it.
                brex.Window.KeyPress(Key.Left, RawInputModifiers.None, PhysicalKey.ArrowLeft, null);
                brex.Window.KeyPress(Key.Down, RawInputModifiers.None, PhysicalKey.ArrowDown, null);
                DialogDriver.RunPendingWork();
                Assert.Equal("/main/task",
                    ((ChangesetDrawInfo)brex.Viewer.Selection.GetSingleSelectedObject()).Branch.Caption);

                // Zooming out must lower the level yet keep all five changeset shapes on the
                // canvas.
                double zoom = brex.Viewer.Zoom.ZoomLevel;
                DialogDriver.Click(brex.Viewer.ZoomOutButton);
                Assert.True(brex.Viewer.Zoom.ZoomLevel < zoom);
                Assert.Equal(5, canvas.Children.OfType<ChangesetShape>().Count());
            }
        }

        [AvaloniaFact]
        public void SearchSelectsTheMatchTheDetailsShowItAndTheViewsFilterRedrawsTheDiagram()
        {
            using (BranchExplorerWindow brex = new BranchExplorerWindow())
            {
                brex.View.DetailsToggleButton.IsChecked = true;
                DialogDriver.Click(brex.View.DetailsToggleButton);

                // the search and the details wait for the typing and the selection to settle
                brex.View.SearchField.GetVisualDescendants().OfType<TextBox>().Single().Text = "cs:3";
                // Runs the UI loop until the token cancels after one second, so the delayed search
                // and details updates happen before the asserts.
                Dispatcher.UIThread.MainLoop(new CancellationTokenSource(1000).Token);
                DialogDriver.RunPendingWork();
                // The search text cs:3 selects changeset 3.
                Assert.Equal("3", ((ChangesetDrawInfo)brex.Viewer.Selection.GetSingleSelectedObject()).Caption);

                // The title link's text is split into runs, so they are joined before comparing.
                Assert.Equal("Changeset 3", string.Concat(brex.View.DetailsView.PropertiesPanel
                    .HeaderPanel.TitlePanel.ObjectLink.TextBlock.Inlines.OfType<Run>().Select(r => r.Text)));

                // only the branches pending to merge: /main/task is merged, /main/fix is empty
                FiltersPanel filters = brex.View.GetVisualDescendants().OfType<FiltersPanel>().Single();
                ToggleSwitch pending = filters.OtherFilterButtonPanel.FilterPopup.PendingToMergeToggleSwitch;
                pending.IsChecked = true;
                // Raising the click event doesn't toggle the switch, so IsChecked is set first for
                // the handler to read.
                pending.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                brex.WaitForLoad();

                // Only /main is laid out, and only its caption is drawn.
                Assert.Equal(new[] { "/main" }, brex.Viewer.ExplorerLayout.BranchDraws.Select(b => b.Caption));
                Assert.Single(brex.Viewer.GetVisualDescendants().OfType<BranchCaptionShape>());
            }
        }

        [AvaloniaFact]
        public void EachBranchCaptionShowsTheBranchsWholeName()
        {
            using (BranchExplorerWindow brex = new BranchExplorerWindow())
            {
                // a branch with one changeset and a name longer than that
                StandInServer.Repository.CreateBranch(brex.Repository.RepSpec, "/main/feature1", 1, null);
                brex.Repository.CheckinOn("/main/feature1", "five");
                // Refresh reloads the diagram so the new branch is drawn; WaitForLoad holds until
                // that ends.
                brex.View.Refresh();
                brex.WaitForLoad();

                foreach (BranchCaptionShape caption in brex.Viewer.GetVisualDescendants().OfType<BranchCaptionShape>())
                {
                    // The caption's first-line layout is private and read by reflection; if the
                    // field is renamed, GetField gives null and the test fails on GetValue.
                    TextLayout layout = (TextLayout)typeof(BranchCaptionShape).GetField("mCaptionFirstLineLayout",
                        BindingFlags.Instance | BindingFlags.NonPublic).GetValue(caption);
                    // The line lengths must add up to the whole caption, 14 characters for
                    // /main/feature1, and no line may be collapsed, so nothing is cut off.
                    Assert.Equal(caption.BranchDraw.Caption.Length, layout.TextLines.Sum(l => l.Length));
                    Assert.DoesNotContain(layout.TextLines, l => l.HasCollapsed);
                }
            }
        }

        [AvaloniaFact]
        public void PickingAUserNamesItOnTheUserFilterButton()
        {
            using (BranchExplorerWindow brex = new BranchExplorerWindow())
            {
                FiltersPanel filters = brex.View.GetVisualDescendants().OfType<FiltersPanel>().Single();
                ListBox users = filters.UserFilterButtonPanel.FilterPopup.ListBox;
                // Setting SelectedItem is the pick; WaitForLoad lets any reload it starts finish
                // before the button is read.
                users.SelectedItem = users.Items.Cast<ListBoxItem>().Single(item => (string)item.Content == "alice");
                brex.WaitForLoad();

                Assert.Equal("alice", filters.UserFilterButtonPanel.Button.Content);
            }
        }

        [AvaloniaFact]
        public void TheSelectedBranchsContextMenuSwitchesTheWorkspaceAndTheDiagramFollows()
        {
            using (BranchExplorerWindow brex = new BranchExplorerWindow())
            {
                BranchDrawInfo task = brex.Viewer.ExplorerLayout.BranchDraws.Single(b => b.Caption == "/main/task");
                VirtualShape shape = (VirtualShape)task.Visual;
                // The branch is selected first so the context menu opens for it.
                brex.Viewer.Selection.SelectShape(shape, false);

                ContextMenu menu = null;
                // A class handler catches whichever context menu opens; the using removes the
                // handler afterwards.
                using (MenuBase.OpenedEvent.AddClassHandler(
                    typeof(ContextMenu), (sender, e) => menu = (ContextMenu)sender))
                {
                    shape.Visual.RaiseEvent(new ContextRequestedEventArgs());
                    // RunJobs processes the queued work that opens the menu, so menu is set after
                    // it.
                    Dispatcher.UIThread.RunJobs();
                }

                menu.Items.OfType<MenuItem>().Single(i => (string)i.Header == "Switch workspace to this branch")
                    .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                // The wait ends once the view is not loading and /main/task is marked as the
                // workspace's branch.
                DialogDriver.WaitFor(() => !brex.View.IsLoading && brex.Viewer.ExplorerLayout
                    .BranchDraws.Single(b => b.Caption == "/main/task").IsWorkspaceBranch);

                // The server's workspace metadata confirms the switch, and no message was shown.
                Assert.Equal("/main/task", StandInServer.Workspaces.GetMetadata(brex.Repository.WkInfo).BranchName);
                Assert.Empty(brex.Messages);
            }
        }

        [AvaloniaFact]
        public void TheOptionsWindowsDisplayOptionIsSavedAndRedrawsTheDiagram()
        {
            using (BranchExplorerWindow brex = new BranchExplorerWindow())
            {
                DialogDriver.Click(brex.Viewer.SettingsButton);
                // The options open as a window owned by the main one, so the test waits for it to
                // appear.
                DialogDriver.WaitFor(() => brex.Window.OwnedWindows.OfType<BranchExplorerOptionsWindow>().Any());
                BranchExplorerOptionsWindow options =
                    brex.Window.OwnedWindows.OfType<BranchExplorerOptionsWindow>().Single();

                CheckBox mergeLinks = options.DisplayOptionsPanel.DisplayMergeLinksCheckBox;
                mergeLinks.IsChecked = false;
                // The click is raised after unchecking so the handler sees the new value; pending
                // work then applies it.
                mergeLinks.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                DialogDriver.RunPendingWork();
                options.Close();

                // the link's shape stays on the canvas and draws nothing
                Assert.False(brex.Viewer.GetVisualDescendants().OfType<MergeLinkShape>()
                    .Single().DisplayOptions.DisplayMergeLinks);
                // The choice is kept in the workspace's saved UI configuration.
                Assert.False(WorkspaceUIConfiguration.Get(brex.Repository.WkInfo).DisplayOptions.DisplayMergeLinks);
            }
        }
    }
}
