/*
 * Covers four topbar notices. The incoming-changes panel must appear once another workspace checks
 * in on the same branch. The shelved-changes panel must show for a shelve and hide again when it
 * is discarded. The switch-workspace button must list recent workspaces in a context menu and open
 * the picked one. The mode bar must show when the workspace metadata cannot be read. Panel
 * visibility is judged by comparing RenderTransform with the instance captured while the panel was
 * hidden: the same object means hidden, a different one means shown.
 */
using System;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckShelvedChanges;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.Topbar;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class TopbarNoticesTests
    {
        [AvaloniaFact]
        public void IncomingChangesNoticeShowsWhenTheBranchMovedOn()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                IncomingChangesNotificationPanel panel = new IncomingChangesNotificationPanel(null);
                panel.SetWorkspace(wk.WkInfo);
                IncomingChangesUpdater updater = new IncomingChangesUpdater(wk.WkInfo, panel);
                // The transform captured here serves as the reference for the hidden state.
                object hidden = panel.RenderTransform;

                // An update with nothing new on the branch must leave the panel hidden.
                updater.Update(DateTime.Now);
                DialogDriver.RunPendingWork();
                Assert.Same(hidden, panel.RenderTransform);

                // A checkin from a second workspace moves the /main head past this workspace.
                CheckinFromOtherWorkspace(wk);
                updater.Update(DateTime.Now);
                DialogDriver.RunPendingWork();

                Assert.NotSame(hidden, panel.RenderTransform);
                // The notice text names the branch that moved on.
                Assert.Contains(panel.GetLogicalDescendants().OfType<TextBlock>(),
                    t => t.Text == "There are new changes on /main");
            }
        }

        [AvaloniaFact]
        public void ShelvedChangesNoticeShowsTheBranchShelveUntilDiscarded()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                ShelvedChangesNotificationPanel panel = new ShelvedChangesNotificationPanel();
                panel.SetWorkspace(wk.WkInfo);
                ShelvedChangesUpdater updater = new ShelvedChangesUpdater(wk.WkInfo, panel);
                object hidden = panel.RenderTransform;

                wk.WriteFile("a.txt", "changed\n");
                // A shelve is made from the changed file with a comment naming /main; the next
                // update must show the panel.
                ChangesetInfo shelve = StandInServer.Workspaces.Shelve(
                    wk.WkInfo, null, "Pending changes shelved on switching from /main");
                updater.Update(DateTime.Now);
                DialogDriver.RunPendingWork();
                Assert.NotSame(hidden, panel.RenderTransform);

                // Discarding must both hide the panel and delete the shelve; the null arguments
                // are collaborators this test doesn't use.
                ShelvedChangesNotificationPanelOperations.DiscardShelvedChanges(
                    wk.WkInfo, shelve, panel, updater, null, null);
                DialogDriver.RunPendingWork();

                Assert.Same(hidden, panel.RenderTransform);
                Assert.Empty(StandInServer.Store.Load(wk.RepSpec).Shelves);
            }
        }

        [AvaloniaFact]
        public void SwitchWorkspaceButtonListsRecentWorkspacesAndOpensThePickedOne()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // The second workspace gets a unique temp folder from a GUID in "N" format (32 hex
                // digits, no hyphens), so runs don't share folders.
                WorkspaceInfo other = StandInServer.Workspaces.Create(
                    "other", Path.Combine(Path.GetTempPath(), "wk-" + Guid.NewGuid().ToString("N")), wk.RepSpec);
                OpenWorkspaceRecorder opener = new OpenWorkspaceRecorder();
                SwitchWorkspaceButton button = new SwitchWorkspaceButton(opener);
                wk.Window.Content = button;

                // Each SetWorkspace adds a recent entry asynchronously, so WaitFor polls the
                // count; setting wk last puts it first in the menu.
                button.SetWorkspace(other);
                DialogDriver.WaitFor(() => CountRecent() == 1);
                button.SetWorkspace(wk.WkInfo);
                button.SetData(wk.WkInfo.Name, wk.WkInfo.ClientPath);
                DialogDriver.WaitFor(() => CountRecent() == 2);
                DialogDriver.RunPendingWork();

                // The button's center is translated into window coordinates so the headless mouse
                // press and release land on it and open its context menu.
                Point center = button.TranslatePoint(
                    new Point(button.Bounds.Width / 2, button.Bounds.Height / 2), wk.Window).Value;
                wk.Window.MouseDown(center, MouseButton.Left);
                wk.Window.MouseUp(center, MouseButton.Left);
                DialogDriver.RunPendingWork();

                Assert.True(button.ContextMenu.IsOpen);
                MenuItem[] items = button.ContextMenu.Items.OfType<MenuItem>().ToArray();
                Assert.Equal(new[] { "wk", "other" }, items.Take(2).Select(i => i.Header as string));

                // Clicks the second entry, "other", by raising the menu item's Click event
                // directly.
                items[1].RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                DialogDriver.RunPendingWork();

                Assert.Equal(other.ClientPath, opener.Opened.ClientPath);
            }
        }

        [AvaloniaFact]
        public void ClientOutdatedBarShowsForAWorkspaceThisClientCannotRead()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                WorkspaceModeNotification bar = WorkspaceModeNotification.BuildForPlastic(null);
                WorkspaceModeNotificationUpdater updater = new WorkspaceModeNotificationUpdater(wk.WkInfo, bar);

                // Fresh metadata is readable, so the bar stays hidden.
                updater.Update();
                Assert.False(bar.IsVisible);

                // Overwrites workspace.json in the metadata directory with a version-2 workspace
                // element; after the next update the bar must be visible.
                File.WriteAllText(Path.Combine(wk.WkInfo.ClientPath,
                    StandInServer.WorkspaceMetadata.DIRECTORY, "workspace.json"), "<workspace version=\"2\"/>");
                updater.Update();

                Assert.True(bar.IsVisible);
            }
        }

        /// <summary>
        /// Counts the recent workspaces in the GUI configuration.
        /// </summary>
        static int CountRecent()
        {
            return PlasticGuiConfig.Get().Configuration.RecentWorkspaces.Count;
        }

        static void CheckinFromOtherWorkspace(WorkspaceFixture wk)
        {
            WorkspaceInfo other = StandInServer.Workspaces.Create(
                "other", Path.Combine(Path.GetTempPath(), "wk-" + Guid.NewGuid().ToString("N")), wk.RepSpec);
            File.WriteAllText(Path.Combine(other.ClientPath, "b.txt"), "b\n");
            StandInServer.Workspaces.Add(other, new[] { Path.Combine(other.ClientPath, "b.txt") });
            StandInServer.Workspaces.Checkin(other, null, "from the other workspace");
        }

        /// <summary>
        /// Records the workspace passed to either OpenWorkspace overload; the other members do
        /// nothing.
        /// </summary>
        class OpenWorkspaceRecorder : IOpenWorkspace
        {
            internal WorkspaceInfo Opened { get; private set; }

            public void OpenWorkspace(WorkspaceInfo wkInfo) { Opened = wkInfo; }
            public void OpenWorkspace(WorkspaceInfo wkInfo, ViewType viewToShow) { Opened = wkInfo; }
            public void OpenWorkspaceAndUpdate(WorkspaceInfo wkInfo) { }
            public void LaunchWorkspaceWindow(string wkPath, bool shouldCloseOtherWorkspaceWindows) { }
            public void ShowWorkspacesView() { }
            public void ShowRepositoriesView() { }
        }
    }
}
