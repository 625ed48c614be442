/*
 * Opens a workspace window on one view, selects rows in that view's table, clicks a context-menu
 * item and checks the diff that the item opens. Every case checks in b.cs twice, first with
 * OLD_CODE and then with NEW_CODE. The expected diff is therefore one changed file, with OLD_CODE
 * on the left and NEW_CODE on the right. ClickAndGetDiffWindow catches the new window through a
 * class handler on Window.WindowOpenedEvent. That handler is subscribed only while the click runs.
 * AssertShowsCodeDiff closes any DiffWindow it checked, even when an assertion fails.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using StandInServer;

using PlasticAvalonia.Tests.Merge;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels;
using XMergeAvalonia;

namespace PlasticAvalonia.Tests.Diff
{
    /// <summary>
    /// The diff windows as the views of a workspace window open them from their menus.
    /// </summary>
    [Collection("Home")]
    public class DiffJobsTests
    {
        [AvaloniaFact]
        public void TwoSelectedChangesetsDiffFromTheOlderToTheNewer()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Checked in one after the other, so older is the changeset holding OLD_CODE and
                // newer the one holding NEW_CODE.
                long older = CheckinCode(fixture, OLD_CODE).ChangesetId;
                long newer = CheckinCode(fixture, NEW_CODE).ChangesetId;
                PlasticWindow window = Open(fixture, ViewType.ChangesetsView);
                ChangesetsView view = (ChangesetsView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;

                // Four changesets are expected although this test checks in only two, so the
                // filter below skips the two it did not create.
                DialogDriver.WaitFor(() => view.Table.Rows != null && view.Table.Rows.Count == 4);
                // Rows are picked by changeset id rather than by position, so the table's sort
                // order does not matter; both matching rows are selected before the menu opens.
                foreach (int row in Enumerable.Range(0, 4).Where(i => IsOneOf(view.Table, i, older, newer)))
                    view.Table.RowSelection.Select(new IndexPath(row));

                DiffWindow diff = ClickAndGetDiffWindow(view.Table, view.Menu,
                    PlasticLocalization.Name.DiffSelectedChangesetsMenuOption);

                AssertShowsCodeDiff(fixture, diff.DiffView, "/b.cs Changed");
            }
        }

        [AvaloniaFact]
        public void BranchDiffListsTheBranchChanges()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                CheckinCode(fixture, OLD_CODE);
                // The branch starts at changeset 2. The workspace switches to it, so the NEW_CODE
                // checkin lands on /main/task and not on main.
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 2, null);
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                CheckinCode(fixture, NEW_CODE);
                PlasticWindow window = Open(fixture, ViewType.BranchesView);
                BranchesView view = (BranchesView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;

                // Two branches are expected; the task branch is found by name because its row
                // position is not assumed.
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2);
                view.Table.RowSelection.Select(new IndexPath(Enumerable.Range(0, 2).First(
                    i => ((BranchTreeNode)view.Table.Rows[i].Model).BranchInfo.BranchName == "/main/task")));

                DiffWindow diff = ClickAndGetDiffWindow(view.Table, view.Menu,
                    PlasticLocalization.Name.DiffAgainstCurrentWorkspace);

                AssertShowsCodeDiff(fixture, diff.DiffView, "/b.cs Changed");
            }
        }

        [AvaloniaFact]
        public void TwoSelectedLabelsDiffTheirChangesets()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Each label goes on the changeset returned by its checkin, so BL001 marks the
                // OLD_CODE changeset and BL002 the NEW_CODE one.
                Repository.CreateLabel(fixture.RepSpec, "BL001", CheckinCode(fixture, OLD_CODE).ChangesetId, null);
                Repository.CreateLabel(fixture.RepSpec, "BL002", CheckinCode(fixture, NEW_CODE).ChangesetId, null);
                PlasticWindow window = Open(fixture, ViewType.LabelsView);
                LabelsView view = (LabelsView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2);
                // With only two rows, selecting indexes 0 and 1 selects both labels, whichever
                // label sits in which row.
                view.Table.RowSelection.Select(new IndexPath(0));
                view.Table.RowSelection.Select(new IndexPath(1));

                DiffWindow diff = ClickAndGetDiffWindow(view.Table, view.Menu,
                    PlasticLocalization.Name.DiffSelectedChangesetContextMenuItem);

                AssertShowsCodeDiff(fixture, diff.DiffView, "/b.cs Changed");
            }
        }

        [AvaloniaFact]
        public void SelectedShelveShowsItsDiffInThePendingChangesView()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // b.cs holds NEW_CODE only long enough to be shelved and is then written back to
                // OLD_CODE. The only difference left is the one stored in the shelve.
                CheckinCode(fixture, OLD_CODE);
                fixture.WriteFile("b.cs", NEW_CODE);
                Workspaces.Shelve(fixture.WkInfo, new List<string> { fixture.GetPath("b.cs") }, "try");
                fixture.WriteFile("b.cs", OLD_CODE);
                PlasticWindow window = Open(fixture, ViewType.PendingChangesView);
                PendingChangesView view = (PendingChangesView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;

                // Raising the click event runs the toggle's handler directly; ShelvesView can
                // still be null right after, so the wait checks it before reading rows.
                view.ToggleShelvesViewMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                DialogDriver.WaitFor(() => view.ShelvesView != null && view.ShelvesView.ShelvesList.Table.Rows.Count == 1);
                view.ShelvesView.ShelvesList.Table.RowSelection.Select(new IndexPath(0));

                // The shelve diff shows inside the pending changes view's main container and not
                // in a window of its own, so the finally in AssertShowsCodeDiff closes nothing
                // here.
                AssertShowsCodeDiff(fixture, (DiffView)view.MainViewContainer.Child, "/b.cs Changed");
            }
        }

        [AvaloniaFact]
        public void ExplorerDiffsTheSelectedFileWithItsPreviousRevision()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // The third checkin touches only a.txt, so the latest changeset is not one of the
                // two revisions of b.cs the title must name.
                long older = CheckinCode(fixture, OLD_CODE).ChangesetId;
                long newer = CheckinCode(fixture, NEW_CODE).ChangesetId;
                fixture.WriteFile("a.txt", "later\n");
                Workspaces.Checkin(fixture.WkInfo, null, "later");
                PlasticWindow window = Open(fixture, ViewType.ItemsView);
                ItemsView view = (ItemsView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;

                // Three rows means the root at row 0 plus its two children; the child index of
                // b.cs is looked up because the children's order is not assumed.
                DialogDriver.WaitFor(() => view.Tree.Rows.Count == 3);
                view.Tree.RowSelection.Select(new IndexPath(0, Enumerable.Range(0, 2).First(
                    i => ((ExpandedTreeNode)view.Tree.Rows[i + 1].Model).RelativePath.EndsWith("b.cs"))));

                // This diff opens an XDiffWindow rather than a DiffWindow, so it needs its own
                // class handler, subscribed only for the click and the wait.
                XDiffWindow diff = null;
                using (Window.WindowOpenedEvent.AddClassHandler(
                    typeof(XDiffWindow), (sender, e) => diff = (XDiffWindow)sender))
                {
                    ClickMenuItem(view.Tree, view.Menu, PlasticLocalization.Name.DiffWithPreviousMenuItem);
                    DialogDriver.WaitFor(() => diff != null);
                }
                // Handed to the fixture so it is closed when the fixture is disposed, even if an
                // assertion below throws.
                fixture.CloseOnDispose(diff);

                // With older = 5 and newer = 6, the expected title is "/b.cs@cs:5 - /b.cs@cs:6".
                Assert.Equal(string.Format("/b.cs@cs:{0} - /b.cs@cs:{1}", older, newer), diff.Title);
                Assert.Equal(OLD_CODE, diff.DiffPanel.LeftEditor.Document.Text);
                Assert.Equal(NEW_CODE, diff.DiffPanel.RightEditor.Document.Text);
                Assert.NotNull(diff.DiffPanel.RightEditor.SyntaxHighlighting);
                Assert.Empty(fixture.Messages);
            }
        }

        /// <summary>
        /// Writes code into b.cs and checks it in. The file is added only when it did not exist on
        /// disk before this call. Two calls give two changesets in which b.cs goes from the first
        /// content to the second.
        /// </summary>
        static ChangesetInfo CheckinCode(WorkspaceFixture fixture, string code)
        {
            bool isNew = !System.IO.File.Exists(fixture.GetPath("b.cs"));
            fixture.WriteFile("b.cs", code);
            if (isNew)
                Workspaces.Add(fixture.WkInfo, new[] { fixture.GetPath("b.cs") });
            return Workspaces.Checkin(fixture.WkInfo, null, "code");
        }

        /// <summary>
        /// Reads the changeset id from the row's model, so it only works on tables whose rows wrap
        /// ChangesetInfo.
        /// </summary>
        static bool IsOneOf(TreeDataGrid table, int row, long first, long second)
        {
            long id = ((ChangesetInfo)table.Rows[row].Model).ChangesetId;
            return id == first || id == second;
        }

        /// <summary>
        /// Registers the window with the fixture so it is closed on dispose even when the test
        /// fails.
        /// </summary>
        static PlasticWindow Open(WorkspaceFixture fixture, ViewType viewType)
        {
            PlasticWindow window = MergeViewJobTests.OpenWorkspace(fixture, viewType);
            fixture.CloseOnDispose(window);
            return window;
        }

        /// <summary>
        /// Captures the DiffWindow that opens while the click is handled. Disposing the
        /// subscription after the wait means that windows opened later do not overwrite result.
        /// </summary>
        static DiffWindow ClickAndGetDiffWindow(Control table, ContextMenu menu, PlasticLocalization.Name name)
        {
            DiffWindow result = null;
            using (Window.WindowOpenedEvent.AddClassHandler(
                typeof(DiffWindow), (sender, e) => result = (DiffWindow)sender))
            {
                ClickMenuItem(table, menu, name);
                DialogDriver.WaitFor(() => result != null);
            }
            return result;
        }

        /// <summary>
        /// The items are looked up after the menu has been opened against the table, and the
        /// enabled check runs then. First throws when no item's header equals the localized text
        /// for name. The menu is closed before the click event is raised, and pending work runs
        /// afterwards so that the item's action starts.
        /// </summary>
        static void ClickMenuItem(Control table, ContextMenu menu, PlasticLocalization.Name name)
        {
            menu.Open(table);
            MenuItem item = menu.GetLogicalDescendants().OfType<MenuItem>().First(
                i => i.Header as string == PlasticLocalization.GetString(name));
            Assert.True(item.IsEnabled);
            menu.Close();
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            DialogDriver.RunPendingWork();
        }

        /// <summary>
        /// Expects exactly one listed file whose path and type read as change, for example "/b.cs
        /// Changed". It then selects that file and checks both text panes and the highlighting. The
        /// finally closes the view's top level only when it is a DiffWindow, so a view embedded in
        /// another window is left open.
        /// </summary>
        static void AssertShowsCodeDiff(WorkspaceFixture fixture, DiffView view, string change)
        {
            try
            {
                DialogDriver.WaitFor(() => view.DiffTreeView.ItemCount == 1);
                Assert.Equal(change, view.DiffTreeView.Items.Cast<FileDifference>()
                    .Select(d => d.Path + " " + d.Type).Single());

                // The text panes are filled only after a file is selected, so the wait is on the
                // right editor's text.
                view.DiffTreeView.SelectedIndex = 0;
                DialogDriver.WaitFor(() => view.DiffPanel.RightEditor.Document.Text == NEW_CODE);
                Assert.Equal(OLD_CODE, view.DiffPanel.LeftEditor.Document.Text);
                Assert.NotNull(view.DiffPanel.RightEditor.SyntaxHighlighting);
                Assert.Empty(fixture.Messages);
            }
            finally
            {
                (TopLevel.GetTopLevel(view) as DiffWindow)?.Close();
            }
        }

        /// <summary>
        /// NEW_CODE adds one field line inside the class body of OLD_CODE, so each diff of b.cs has
        /// a single inserted line.
        /// </summary>
        const string OLD_CODE = "class B\n{\n}\n";
        const string NEW_CODE = "class B\n{\n    int mC;\n}\n";
    }
}
