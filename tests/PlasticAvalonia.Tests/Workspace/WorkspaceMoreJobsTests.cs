/*
 * Headless xUnit tests that open a full PlasticWindow on a WorkspaceFixture workspace and drive
 * the view that the sidebar shows for a ViewType. They cover changelist create, rename and delete,
 * switching to a label with a shelve and conflicts, diffing a file from a browsed changeset, and a
 * lock rule from checkout through release and removal. The helpers wrap the UI plumbing: OpenView
 * builds the window and registers it for closing; SelectRow waits for a matching row and selects
 * it by model index; MenuItemOf opens a context menu, picks an item and closes the menu; Click
 * raises the routed event and runs pending work; AnswerDialogs answers a chain of dialogs by
 * polling. The Home collection puts these tests in one xUnit collection, so they do not run in
 * parallel with each other or with other tests in that collection.
 */
using System;
using System.Diagnostics;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using PlasticGui.WorkspaceWindow.Locks;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.PendingChanges;
using StandInServer;
using XMergeAvalonia;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

namespace PlasticAvalonia.Tests.Workspace
{
    /// <summary>
    /// More workspace jobs through the views the workspace window's sidebar builds.
    /// </summary>
    [Collection("Home")]
    public class WorkspaceMoreJobsTests
    {
        [AvaloniaFact]
        public void ChangesMoveIntoANewChangelistThatIsThenRenamedAndDeleted()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // Changelist use is a global GUI setting, so it is set before the view is opened
                // and built.
                PlasticGuiConfig.Get().Configuration.CommitUseChangeLists = true;
                // The edit gives the pending changes view one change to move.
                wk.WriteFile("a.txt", "second\n");
                PendingChangesView view = (PendingChangesView)OpenView(wk, ViewType.PendingChangesView);

                SelectRow(view, node => node is PendingChangeInfo);
                MenuItem moveTo = MenuItemOf(view, PlasticLocalization.Name.MoveToChangelistMenu);
                // The first entry of the Move to changelist submenu is clicked, and the next step
                // waits for the create-changelist dialog it opens.
                Click(moveTo.ItemsSource.OfType<MenuItem>().First());
                AnswerChangelistDialog(view, "docs");
                // Changelist paths are workspace-relative with a leading slash, such as "/a.txt".
                DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).Changelists
                    .Any(c => c.Name == "docs" && c.Paths.Contains("/a.txt")));

                // The null-conditional makes rows that are not changelists compare null with
                // "docs", so they never match.
                SelectRow(view, node => (node as ChangelistNode)?.ChangelistInfo.Name == "docs");
                Click(MenuItemOf(view, PlasticLocalization.Name.EditChangelist));
                AnswerChangelistDialog(view, "notes");
                // Single requires exactly one changelist, so the edit must rename "docs" rather
                // than add a second list.
                DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).Changelists.Single().Name == "notes");

                SelectRow(view, node => (node as ChangelistNode)?.ChangelistInfo.Name == "notes");
                Click(MenuItemOf(view, PlasticLocalization.Name.DeleteChangelist));
                // No dialog is answered here, so this wait passes only if the delete finishes
                // without asking.
                DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).Changelists.Count == 0);
                Assert.Empty(wk.Messages);
            }
        }

        [AvaloniaFact]
        public void SwitchToALabelShelvesThePendingChangesAndAsksBeforeApplyingThemWithConflicts()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // Label BL001 goes on changeset 1, the fixture's first checkin.
                Repository.CreateLabel(wk.RepSpec, "BL001", 1, null);
                Workspaces.Checkout(wk.WkInfo, new[] { wk.GetPath("a.txt") });
                wk.WriteFile("a.txt", "second\n");
                // This checkin makes changeset 2, which moves the head past the label.
                Workspaces.Checkin(wk.WkInfo, null, "second");
                ClientConfigData config = ClientConfig.Get().GetClientConfigData();
                // Saving the config makes the switch shelve local changes instead of asking what
                // to do with them.
                config.SetPendingChangesOnSwitchAction(UserAction.Stash);
                ClientConfig.Get().Save(config);
                // The local text differs from both checked-in revisions, so bringing the shelve
                // back onto changeset 1 conflicts.
                wk.WriteFile("a.txt", "local\n");
                LabelsView view = (LabelsView)OpenView(wk, ViewType.LabelsView);
                // Row 0 is the only label, BL001.
                view.Table.RowSelection.Select(new IndexPath(0));

                // Shelve and switch; the shelve was made on the changeset after the label's.
                Func<bool> answered = AnswerDialogs((Window)TopLevel.GetTopLevel(view),
                    typeof(ShelvePendingChangesDialog), "Switch",
                    typeof(AppUiFramework.Controls.MessageBox), PlasticLocalization.GetString(
                        PlasticLocalization.Name.OkButton));
                // (the menu is clicked while open, and goes before the question comes)
                view.Menu.Open(view.Table);
                // Starts true, so the final assert fails if the posted check never runs.
                bool bMenuOpenOnQuestion = true;
                // The check runs once the UI loop reaches background work after the click, which
                // is when the question is up, and it records whether the menu is still open then.
                Dispatcher.UIThread.Post(() => bMenuOpenOnQuestion = view.Menu.IsOpen, DispatcherPriority.Background);
                Click(ItemOf(view.Menu, PlasticLocalization.Name.SwitchToThisLabel));

                // The wait ends once the repository holds no shelves again.
                DialogDriver.WaitFor(() => Store.Load(wk.RepSpec).Shelves.Count == 0);
                Assert.True(answered());
                Assert.False(bMenuOpenOnQuestion);
                // The workspace sits on the label's changeset 1, yet a.txt keeps the local text,
                // so the shelved change came back.
                Assert.Equal(1, Workspaces.GetMetadata(wk.WkInfo).ChangesetId);
                Assert.Equal("local\n", wk.ReadFile("a.txt"));
                Assert.Empty(wk.Messages);
            }
        }

        [AvaloniaFact]
        public void RepositoryBrowsedAtAChangesetDiffsAFileWithItsPreviousRevision()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                Workspaces.Checkout(wk.WkInfo, new[] { wk.GetPath("a.txt") });
                wk.WriteFile("a.txt", "second\n");
                Workspaces.Checkin(wk.WkInfo, null, "second");
                ChangesetsView view = (ChangesetsView)OpenView(wk, ViewType.ChangesetsView);
                // Waits for three rows, so the changeset with id 2 from the checkin above is
                // listed before it is selected.
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 3);
                SelectRow(view.Table, node => ((ChangesetInfo)node).ChangesetId == 2);
                Click(MenuItemOf(view.Table, view.Menu, PlasticLocalization.Name.BrowseRepositoryOnChangeset));
                // The browse view opens overlapped on the changesets view and is read from
                // OverlappedContent.
                BrowseRepositoryView browse = (BrowseRepositoryView)view.OverlappedContent;
                DialogDriver.WaitFor(() => browse.Tree.Rows.Count > 0);
                XDiffWindow diff = null;
                // The class handler catches the XDiffWindow whatever code opens it; disposing the
                // returned subscription at the end of the using removes the handler.
                using (Window.WindowOpenedEvent.AddClassHandler(
                    typeof(XDiffWindow), (sender, e) => diff = (XDiffWindow)sender))
                {
                    SelectRow(browse.Tree, node => node is BrowseRepositoryTreeNode file && file.Node.Name == "a.txt");
                    Click(MenuItemOf(browse.Tree, browse.Menu, PlasticLocalization.Name.DiffWithPrevious));
                    DialogDriver.WaitFor(() => diff != null);
                }

                // Left is the previous revision from changeset 1, and right is the revision from
                // the browsed changeset 2.
                Assert.Equal("first\n", diff.DiffPanel.LeftEditor.Document.Text);
                Assert.Equal("second\n", diff.DiffPanel.RightEditor.Document.Text);
                // Closed here because it is not registered with CloseOnDispose.
                diff.Close();
                Assert.Empty(wk.Messages);
            }
        }

        [AvaloniaFact]
        public void CheckoutOfAFileALockRuleNamesLocksItUntilTheLocksViewReleasesAndRemovesIt()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // Makes every *.txt file match a lock rule; the lambda returns 0 because Update
                // expects a value.
                Store.Update(wk.RepSpec, data => { data.LockRules.Add("*.txt"); return 0; });
                ItemsView view = (ItemsView)OpenView(wk, ViewType.ItemsView);
                // Two rows are the root and a.txt; IndexPath(0, 0) is the first child of the root.
                DialogDriver.WaitFor(() => view.Tree.Rows.Count == 2);
                view.Tree.RowSelection.Select(new IndexPath(0, 0));

                view.Operations.Checkout();
                // The checkout of a file that a rule names creates exactly one lock.
                DialogDriver.WaitFor(() => LockOperations.GetLocks(wk.RepSpec).Count == 1);
                // Raising Click as a routed event does not toggle the button itself, so IsChecked
                // is set first.
                view.LocksButton.IsChecked = true;
                view.LocksButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                LocksView locks = view.GetLogicalDescendants().OfType<LocksView>().Single();
                DialogDriver.WaitFor(() => locks.LocksList.Table.Rows.Count == 1);

                locks.LocksList.Table.RowSelection.Select(new IndexPath(0));
                DialogDriver.Click(LocksButton(locks, PlasticLocalization.Name.ButtonReleaseLocks));
                // Releasing keeps the lock in Retained status; only the removal below deletes it.
                DialogDriver.WaitFor(() => LockOperations.GetLocks(wk.RepSpec).Single().Status == LockInfo.LockStatus.Retained);
                // The row is selected again before the second button is used.
                locks.LocksList.Table.RowSelection.Select(new IndexPath(0));
                DialogDriver.Click(LocksButton(locks, PlasticLocalization.Name.ButtonRemoveLocks));
                DialogDriver.WaitFor(() => locks.LocksList.Table.Rows.Count == 0);
                Assert.Empty(LockOperations.GetLocks(wk.RepSpec));
                Assert.Empty(wk.Messages);
            }
        }

        static Button LocksButton(LocksView locks, PlasticLocalization.Name name)
        {
            // Single fails when no button, or more than one, carries the localized caption.
            return locks.GetLogicalDescendants().OfType<Button>().Single(
                b => ButtonText(b) == PlasticLocalization.GetString(name));
        }

        // Answers, from inside the UI loop, the next dialogs the window opens: pairs of the
        // dialog's type and the caption of the button to click. Gives up after a while, so that
        // a dialog that never opens fails the test.
        static Func<bool> AnswerDialogs(Window owner, params object[] answers)
        {
            // next points at the current type and caption pair; the posted callback and the
            // returned predicate share it through the closure.
            int next = 0;
            Stopwatch watch = Stopwatch.StartNew();
            Action answer = null;
            // Example: for four answers, the first dialog moves next to 2 and the second to 4,
            // which equals Length, so polling stops and the predicate turns true.
            answer = () =>
            {
                Window dialog = owner.OwnedWindows.FirstOrDefault(
                    w => ((Type)answers[next]).IsInstanceOfType(w) && w.IsVisible);
                if (dialog != null)
                {
                    dialog.GetLogicalDescendants().OfType<Button>()
                        .First(b => ButtonText(b) == (string)answers[next + 1])
                        .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    next += 2;
                }
                // Polling stops after 10 seconds even if dialogs are still unanswered, and the
                // predicate then stays false.
                if (next < answers.Length && watch.ElapsedMilliseconds < 10000)
                    Dispatcher.UIThread.Post(answer, DispatcherPriority.Background);
            };
            Dispatcher.UIThread.Post(answer, DispatcherPriority.Background);
            return () => next == answers.Length;
        }

        static string ButtonText(Button button)
        {
            // A string or a TextBlock caption is read; any other content gives null.
            return button.Content as string ?? (button.Content as TextBlock)?.Text;
        }

        static void AnswerChangelistDialog(Control view, string name)
        {
            CreateChangelistDialog dialog = GetDialog<CreateChangelistDialog>(view);
            dialog.ChangelistNameEntry.Text = name;
            DialogDriver.Click(dialog.OkButton);
        }

        static void SelectRow(PendingChangesView view, Func<object, bool> match)
        {
            // Also waits for the pending changes area to finish updating, so the row that is found
            // belongs to the settled list.
            DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && RowOf(view.Tree, match) >= 0);
            SelectRow(view.Tree, match);
        }

        static void SelectRow(TreeDataGrid tree, Func<object, bool> match)
        {
            DialogDriver.WaitFor(() => RowOf(tree, match) >= 0);
            // Clearing first leaves exactly one row selected.
            tree.RowSelection.Clear();
            // The visible row index is turned into the model's IndexPath, which differs from the
            // row index once tree nodes are expanded.
            tree.RowSelection.Select(tree.Rows.RowIndexToModelIndex(RowOf(tree, match)));
        }

        // (by index: the rows' enumerator hands out one reused row)
        static int RowOf(TreeDataGrid tree, Func<object, bool> match)
        {
            for (int i = 0; i < tree.Rows.Count; i++)
            {
                if (match(tree.Rows[i].Model))
                    return i;
            }
            return -1;
        }

        // The menu the view pops up for its selection, as a right click does.
        static MenuItem MenuItemOf(PendingChangesView view, PlasticLocalization.Name name)
        {
            // A context request on the tree lets the view build its menu for the current
            // selection, as a right click does.
            view.Tree.RaiseEvent(new ContextRequestedEventArgs());
            return ItemOfOpenMenu(view.Menu, name);
        }

        static MenuItem MenuItemOf(Control table, ContextMenu menu, PlasticLocalization.Name name)
        {
            menu.Open(table);
            return ItemOfOpenMenu(menu, name);
        }

        static MenuItem ItemOfOpenMenu(ContextMenu menu, PlasticLocalization.Name name)
        {
            MenuItem item = ItemOf(menu, name);
            // The menu is closed once the item is found; the item is still used afterwards to
            // raise its click.
            menu.Close();
            return item;
        }

        static MenuItem ItemOf(ContextMenu menu, PlasticLocalization.Name name)
        {
            // Items are matched by their Header string against the localized text, and First
            // throws when none matches.
            return menu.GetLogicalDescendants().OfType<MenuItem>().First(
                i => i.Header as string == PlasticLocalization.GetString(name));
        }

        static void Click(MenuItem item)
        {
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            // Runs the work the command posted to the UI loop before the test goes on.
            DialogDriver.RunPendingWork();
        }

        static T GetDialog<T>(Control view) where T : Window
        {
            Window window = (Window)TopLevel.GetTopLevel(view);
            // The dialog is looked for among the windows owned by the view's top-level window.
            DialogDriver.WaitFor(() => window.OwnedWindows.OfType<T>().Any());
            return window.OwnedWindows.OfType<T>().Single();
        }

        static Control OpenView(WorkspaceFixture wk, ViewType viewType)
        {
            // The flag is set before the window is constructed.
            WindowHandler.IsUnitTesting = true;
            PlasticWindow window = new PlasticWindow(
                null, null, null, null, null, null, null, new GuiHelpEvents(), null);
            window.Show();
            // Registered so the fixture closes it before the workspace folder is deleted.
            wk.CloseOnDispose(window);
            window.OpenWorkspace(wk.WkInfo, viewType);
            DialogDriver.RunPendingWork();
            // The sidebar's current view is the one the given viewType selected.
            return window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
        }
    }
}
