/*
 * Runs end-to-end tests on a full PlasticWindow opened for a WorkspaceFixture. Sync views, pushes,
 * Git sync, retry and permissions are driven through the window's buttons, context menus and owned
 * dialogs. Results are then checked in StandInServer's stored data, the sync view store or a Git
 * remote. OpenWindow builds the window, ShowBranches selects a branch row, ClickMenuItem fires a
 * context menu entry, and Answer fills and confirms the next owned dialog. The window does its
 * work asynchronously, so every step waits by polling with DialogDriver.WaitFor or
 * SyncViewTests.RunUntil.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using AppUiFramework.Controls;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.Security;
using PlasticGui.WorkspaceWindow.Sync;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.Replication;
using PlasticAvalonia.WorkspaceWindow.Views.Replication.GitSync;
using PlasticAvalonia.WorkspaceWindow.Views.Sync;

namespace PlasticAvalonia.Tests.Sync
{
    [Collection("Home")]
    public class SyncViewJobsTests
    {
        [AvaloniaFact]
        public void ASyncViewMadeFromTheSidebarPushesItsSourceBranchesToTheTarget()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                RepositorySpec backup = fixture.Driver.CreateRepository("backup");
                // Creates a branch off the main branch's changeset, so that the sync view has a
                // branch to push to "backup".
                StandInServer.Repository.CreateBranch(
                    fixture.RepSpec, "/main/task", Plastic.API.GetMainBranch(fixture.RepSpec).Changeset, null);
                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;

                PlasticWindow window = OpenWindow(fixture.WkInfo);

                // OpenWindow opens the sync view, so the sidebar's current view is expected to be
                // the SyncReplicationView.
                SyncReplicationView view = (SyncReplicationView)
                    window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;

                // The button is only enabled once the view has finished loading; clicking earlier
                // would do nothing.
                DialogDriver.WaitFor(() => view.AddSyncViewButton.IsEffectivelyEnabled);
                DialogDriver.Click(view.AddSyncViewButton);
                Answer<InputTextDialog>(window, d => d.NameEntry.Text = "nightly", d => d.OkButton);
                // The test waits on the store rather than on the screen, so the new name must
                // actually be saved.
                DialogDriver.WaitFor(() => SyncViewDataStore.ReadSyncViews().Any(v => v.Name == "nightly"));

                DialogDriver.Click(view.AddSrcSyncViewRepoButton);
                PickRepository(window, "project");
                SyncViewTests.RunUntil(() => SyncViewTests.Rows(view.Table).Contains("project@local"));

                // Selects the first row, the source just added. That selection is what enables the
                // button for adding a destination under it.
                view.Table.RowSelection.Select(view.Table.Rows.RowIndexToModelIndex(0));
                SyncViewTests.RunUntil(() => view.AddDstSyncViewRepoButton.IsEnabled);
                DialogDriver.Click(view.AddDstSyncViewRepoButton);
                PickRepository(window, "backup");
                // Once the target is added, the table lists the outgoing branch, showing that the
                // source and target were compared.
                SyncViewTests.RunUntil(() => SyncViewTests.Rows(view.Table).Contains("/main/task"));

                DialogDriver.Click(view.PushVisibleButton);
                // First waits for the branch to reach the backup repository. It then waits for the
                // progress panel's close button, which shows the replication has ended before the
                // next step.
                DialogDriver.WaitFor(() => StandInServer.Repository.FindBranch(
                    StandInServer.Store.Load(backup), "/main/task") != null);
                DialogDriver.WaitFor(() => window.WorkspacePanel.WorkspaceView.ProgressPanel
                    is ReplicationProgressPanel panel && panel.CloseButton.IsVisible);

                DialogDriver.Click(view.RenameSyncViewButton);
                Answer<InputTextDialog>(window, d => d.NameEntry.Text = "weekly", d => d.OkButton);
                // Single also confirms that the rename changed the existing view instead of adding
                // a second one.
                DialogDriver.WaitFor(() => SyncViewDataStore.ReadSyncViews().Single().Name == "weekly");

                DialogDriver.Click(view.DeleteSyncViewButton);
                DialogDriver.WaitFor(() => SyncViewDataStore.ReadSyncViews().Count == 0);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void ANewSyncViewWithATakenNameIsRefusedAndTheSavedOneKept()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Saves a view named "nightly" with one source beforehand. A refused duplicate
                // must then leave exactly that view and its source in the store.
                SyncView nightly = new SyncView("nightly");
                nightly.ReplicationSources.Add(new SyncReplicationSource(nightly, fixture.RepSpec));
                SyncViewDataStore.SaveSyncView(nightly);

                PlasticWindow window = OpenWindow(fixture.WkInfo);
                SyncReplicationView view = (SyncReplicationView)
                    window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;

                DialogDriver.WaitFor(() => view.AddSyncViewButton.IsEffectivelyEnabled);
                DialogDriver.Click(view.AddSyncViewButton);
                Answer<InputTextDialog>(window, d => d.NameEntry.Text = "nightly", d => d.OkButton);
                // The refusal arrives as a message collected by the fixture, not as a dialog the
                // test has to close.
                DialogDriver.WaitFor(() => fixture.Messages.Count > 0);

                Assert.Equal("A sync view named 'nightly' already exists.", fixture.Messages.Single());
                // The stored view still has its one source, so it was not replaced by the new,
                // empty view.
                Assert.Single(SyncViewDataStore.ReadSyncViews().Single().ReplicationSources);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void SyncWithGitFromTheBranchesViewSendsTheChangesetsToGit()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                string home = System.Environment.GetEnvironmentVariable("HOME");
                // Creates a bare repository under HOME, so the Git sync has a remote it can push
                // to.
                string remote = Path.Combine(home, "remote.git");
                GitSyncTests.Git(home, "init", "--quiet", "--bare", remote);

                PlasticWindow window = OpenWindow(fixture.WkInfo);
                BranchesView view = ShowBranches(window, "/main");
                ClickMenuItem(view.Menu, view.Table, "Sync with Git...");
                Answer<GitSyncDialog>(window,
                    d =>
                    {
                        // Lets the dialog finish loading before its only DropDownTextBox receives
                        // the remote's path.
                        DialogDriver.RunPendingWork();
                        d.GetLogicalDescendants().OfType<DropDownTextBox>().Single().Text = remote;
                    },
                    d => d.GetLogicalDescendants().OfType<Button>().Single(b => b.IsDefault));

                SyncViewTests.RunUntil(() => window.WorkspacePanel.WorkspaceView.ProgressPanel
                    is WorkspaceWindow.ProgressPanel panel && panel.IsProgressOperationFinished);
                // The latest commit on the remote's master must have the subject "first", which
                // shows the changesets were written to Git.
                Assert.Equal("first", GitSyncTests.Git(home, "--git-dir=" + remote, "log", "-1", "--format=%s", "master").Trim());
                window.Close();
            }
        }

        [AvaloniaFact]
        public void APushThatFailsCanBeRetriedFromTheProgressPanelOnceTheCauseIsGone()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                StandInServer.Store.CreateServer("remote");
                // The remote server gets its own repository with an unrelated /main/task. Pushing
                // the fixture's /main/task there therefore fails.
                RepositorySpec clash = StandInServer.Store.CreateRepository("remote", "clash").GetRepSpec();
                StandInServer.Repository.CreateBranch(
                    fixture.RepSpec, "/main/task", Plastic.API.GetMainBranch(fixture.RepSpec).Changeset, null);
                BranchInfo other = StandInServer.Repository.CreateBranch(
                    clash, "/main/task", Plastic.API.GetMainBranch(clash).Changeset, null);

                PlasticWindow window = OpenWindow(fixture.WkInfo);
                BranchesView view = ShowBranches(window, "/main/task");
                ClickMenuItem(view.Menu, view.Table, "Push this branch...");
                Answer<ReplicationDialog>(window, d =>
                {
                    DialogDriver.RunPendingWork();
                    d.DestinationServerEntry.Text = "remote";
                    d.DestinationRepositoryEntry.Text = "clash";
                }, d => d.ReplicateButton);

                // The lambda stores the panel in this variable, so after the wait the test can
                // click its Retry button.
                ReplicationProgressPanel panel = null;
                SyncViewTests.RunUntil(() => (panel = window.WorkspacePanel.WorkspaceView.ProgressPanel
                    as ReplicationProgressPanel) != null && panel.RetryButton.IsVisible);

                // Removing the clashing branch takes away the cause of the failure before the
                // retry.
                StandInServer.Repository.DeleteBranch(clash, other.Id);
                DialogDriver.Click(panel.RetryButton);
                // The retry reopens the replication dialog. Nothing is filled in, so the
                // destination set before is what gets replicated.
                Answer<ReplicationDialog>(window, d => DialogDriver.RunPendingWork(), d => d.ReplicateButton);

                // A matching GUID shows that the remote now holds the fixture's own branch, not
                // the deleted one.
                SyncViewTests.RunUntil(() => StandInServer.Repository.FindBranch(
                    StandInServer.Store.Load(clash), "/main/task")?.GUID == Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task").GUID);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void PermissionsOfABranchOpenFromTheBranchesViewAndKeepWhatIsSet()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                PlasticWindow window = OpenWindow(fixture.WkInfo);
                BranchesView view = ShowBranches(window, "/main");
                ClickMenuItem(view.Menu, view.Table, "Permissions...");
                Answer<PermissionsDialog>(window, d =>
                {
                    DialogDriver.RunPendingWork();
                    ((SelectUserGroupPopup.IListener)d).OnUserToggled(new SEID("bob"), true);
                    // Checks the first check box in the dialog's only panel, so that bob's entry
                    // carries a set permission when OK is pressed.
                    d.Panels.Single().GetLogicalDescendants().OfType<CheckBox>().First().IsChecked = true;
                }, d => d.OkButton);

                // Saving runs in the background, so the test waits until the branch's permissions
                // are no longer empty.
                DialogDriver.WaitFor(() => PermissionsOperations.GetPermissions(fixture.RepSpec, "br:/main").Any());
                Assert.Equal("bob", PermissionsOperations.GetPermissions(fixture.RepSpec, "br:/main").Single().Member.Name);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void PermissionsOfAPathOpenFromTheItemsView()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                PlasticWindow window = OpenWindow(fixture.WkInfo);
                window.ShowView(ViewType.ItemsView);
                ItemsView view = (ItemsView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                SyncViewTests.RunUntil(() => view.Tree.Rows.Count > 1);
                // Selects the second row, on the assumption that row 0 is the workspace root. The
                // row selected here is the path the permissions apply to.
                view.Tree.RowSelection.Select(view.Tree.Rows.RowIndexToModelIndex(1));
                DialogDriver.RunPendingWork();
                // Reads back the path of the selected item, to work out which spec the permissions
                // are stored under.
                view.GetSelectedControlled(out string path);

                ClickMenuItem(view.Menu, view.Tree, "Permissions...");
                Answer<PermissionsDialog>(window, d =>
                {
                    DialogDriver.RunPendingWork();
                    ((SelectUserGroupPopup.IListener)d).OnUserToggled(new SEID("bob"), true);
                    d.Panels.Single().GetLogicalDescendants().OfType<CheckBox>().First().IsChecked = true;
                }, d => d.OkButton);

                // Turns the workspace path into CM format and then into a path spec. This is the
                // same key the dialog stores the permissions under.
                string spec = PermissionsOperations.GetPathSpec(Codice.Client.Common.WorkspacePath.ToCMFormat(path));
                DialogDriver.WaitFor(() => PermissionsOperations.GetPermissions(fixture.RepSpec, spec).Any());
                Assert.Equal("bob", PermissionsOperations.GetPermissions(fixture.RepSpec, spec).Single().Member.Name);
                window.Close();
            }
        }

        static BranchesView ShowBranches(PlasticWindow window, string branch)
        {
            window.ShowView(ViewType.BranchesView);
            BranchesView view = (BranchesView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
            // Branches load asynchronously, so the loop runs until the wanted branch appears among
            // the rows.
            SyncViewTests.RunUntil(() => Enumerable.Range(0, view.Table.Rows.Count).Any(
                i => ((BranchTreeNode)view.Table.Rows[i].Model).BranchInfo.Name == branch));
            // Finds the row index of the branch and converts it to a model index, because
            // RowSelection works on model indexes.
            view.Table.RowSelection.Select(view.Table.Rows.RowIndexToModelIndex(Enumerable.Range(0, view.Table.Rows.Count)
                .First(i => ((BranchTreeNode)view.Table.Rows[i].Model).BranchInfo.Name == branch)));
            DialogDriver.RunPendingWork();
            return view;
        }

        static void ClickMenuItem(ContextMenu menu, Control target, string header)
        {
            // Opens the menu on the target so its items are built for the current selection. It is
            // closed again before the click is raised, so no popup stays open.
            menu.Open(target);
            // First throws if no item has this header, including items inside submenus.
            MenuItem item = Items(menu).First(i => (string)i.Header == header);
            menu.Close();
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        static IEnumerable<MenuItem> Items(ItemsControl menu)
        {
            // Flattens the menu depth first: each item, then its nested items, so a header can be
            // found at any level.
            return menu.Items.OfType<MenuItem>().SelectMany(i => new[] { i }.Concat(Items(i)));
        }

        internal static PlasticWindow OpenWindow(WorkspaceInfo wkInfo)
        {
            // Turned on before the handler and window are created, so both of them see
            // unit-testing mode.
            WindowHandler.IsUnitTesting = true;
            GuiHelpEvents helpEvents = GuiHelpEvents.InitFromFile(
                Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "guihelp.events"));
            OpenedCodeReviewWindows reviewWindows = new OpenedCodeReviewWindows();
            WindowHandler handler = new WindowHandler(null, helpEvents, Plastic.WebRestAPI,
                new ClassicDesktopStyleApplicationLifetime(), reviewWindows);

            // The same handler instance is passed for five of the window's handler parameters.
            PlasticWindow window = new PlasticWindow(Plastic.WebRestAPI,
                handler, handler, handler, handler, handler, null, helpEvents, reviewWindows);
            window.Show();
            // Opens the workspace straight on the sync view. Tests that need another view switch
            // to it afterwards.
            window.OpenWorkspace(wkInfo, ViewType.SyncView);
            DialogDriver.RunPendingWork();
            return window;
        }

        static void PickRepository(Window window, string name)
        {
            Answer<RepositoryExplorerDialog>(window, d =>
            {
                // Like a user, clicks the row again until the loading is over and OK takes it.
                DialogDriver.WaitFor(() =>
                {
                    // A result of -1 means the repository is not yet listed. In that case only the
                    // selection is cleared and the wait goes on.
                    int index = Enumerable.Range(0, d.RepositoriesTable.Rows.Count).FirstOrDefault(
                        i => ((RepositoryInfo)d.RepositoriesTable.Rows[i].Model).Name == name, -1);
                    d.RepositoriesTable.RowSelection.Clear();
                    if (index != -1)
                        d.RepositoriesTable.RowSelection.Select(new IndexPath(index));
                    // The wait ends only when OK is enabled, that is, once the loading is over and
                    // the selection has been accepted.
                    return d.OkButton.IsEnabled;
                });
            }, d => d.OkButton);
        }

        static void Answer<T>(Window owner, System.Action<T> fill, System.Func<T, Button> button) where T : Window
        {
            // Waits until the owner has a window of this type. Single then throws if two are open
            // at once.
            DialogDriver.WaitFor(() => owner.OwnedWindows.OfType<T>().Any());
            T dialog = owner.OwnedWindows.OfType<T>().Single();
            // Fills the dialog before clicking, because the button's handler reads the fields as
            // they stand.
            fill(dialog);
            DialogDriver.Click(button(dialog));
        }
    }
}
