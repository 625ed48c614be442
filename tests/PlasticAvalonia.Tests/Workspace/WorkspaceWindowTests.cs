/*
 * Headless xUnit tests that open the workspace window on a WorkspaceFixture workspace through the
 * nested WindowOnWorkspace and use the view its Sidebar shows. They cover the items explorer
 * (listing, add and checkout, update, history, annotate, locks) and the pending changes view
 * (checkin with comment, undo, shelve, and options that change the list). Each test waits on the
 * view's tree rows or on the repository data, then checks the files on disk and that no program
 * message was shown. The window is disposed before the fixture, so it closes while the workspace
 * still exists. The Home collection keeps these tests from running in parallel with the other
 * tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using AvaloniaEdit;
using Xunit;

using Codice.Client.Commands;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow;
using StandInServer;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Sidebar;
using PlasticAvalonia.WorkspaceWindow.Views.Annotate;
using PlasticAvalonia.WorkspaceWindow.Views.History;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options;

namespace PlasticAvalonia.Tests.Workspace
{
    /// <summary>
    /// The workspace views as the workspace window's Sidebar builds them.
    /// </summary>
    [Collection("Home")]
    public class WorkspaceWindowTests
    {
        [AvaloniaFact]
        public void TheExplorerListsTheWorkspaceItems()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // b.txt is never added, so it stays a private file.
                wk.WriteFile("b.txt", "private\n");
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.ItemsView))
                {
                    ItemsView view = (ItemsView)window.Sidebar.CurrentView;

                    // Three rows are the root plus a.txt and b.txt; Skip(1) drops the root row.
                    DialogDriver.WaitFor(() => view.Tree.Rows.Count == 3);
                    // Relative paths begin with a slash, which TrimStart removes before the names
                    // are compared.
                    Assert.Equal(new[] { "a.txt", "b.txt" }, view.Tree.Rows.Skip(1)
                        .Select(r => ((ExpandedTreeNode)r.Model).RelativePath.TrimStart('/')));
                }
            }
        }

        [AvaloniaFact]
        public void TheExplorerAddsAndChecksOutTheSelectedItems()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("b.txt", "private\n");
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.ItemsView))
                {
                    ItemsView view = (ItemsView)window.Sidebar.CurrentView;
                    DialogDriver.WaitFor(() => view.Tree.Rows.Count == 3);

                    // IndexPath(0, 1) is the root's second child, b.txt, which is added.
                    view.Tree.RowSelection.Select(new IndexPath(0, 1));
                    view.Operations.Add();
                    // Waits until the add has produced the dynamic pending changes view before the
                    // selection changes.
                    DialogDriver.WaitFor(() => view.GetDynamicPendingChangesView() != null);
                    // IndexPath(0, 0) is a.txt, which is checked out.
                    view.Tree.RowSelection.Select(new IndexPath(0, 0));
                    view.Operations.Checkout();

                    // Both items must be controlled changes before their types are compared.
                    DialogDriver.WaitFor(() => StandInServer.Workspaces.GetStatus(wk.WkInfo).Count(c => c.IsControlled) == 2);
                    // Ordered by path, "/a.txt" comes before "/b.txt", so the check-out is
                    // expected before the add.
                    Assert.Equal(new[] { WorkspaceChangeType.CheckedOut, WorkspaceChangeType.Added },
                        StandInServer.Workspaces.GetStatus(wk.WkInfo).OrderBy(c => c.Path).Select(c => c.Type));
                    // Runs any work still queued, so a late error message is in Messages before
                    // the assert.
                    DialogDriver.RunPendingWork();
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void PendingChangesListsTheChangeAndChecksItInWithTheComment()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "second\n");
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.PendingChangesView))
                {
                    PendingChangesView view = (PendingChangesView)window.Sidebar.CurrentView;

                    // The list must be settled and show at least one row before the comment is
                    // typed.
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.Tree.Rows.Count > 0);
                    view.CommentsText.Text = "second";
                    // Raising Click on the split button runs its main action, not the dropdown.
                    view.CheckinSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));

                    // The comment box is emptied once the checkin completes.
                    DialogDriver.WaitFor(() => view.CommentsText.Text == string.Empty);
                    // Changeset 2 follows the fixture's changeset 1.
                    Assert.Equal(2, StandInServer.Workspaces.GetMetadata(wk.WkInfo).ChangesetId);
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.Tree.Rows.Count == 0);
                    Assert.Empty(StandInServer.Workspaces.GetStatus(wk.WkInfo));
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void PendingChangesUndoRestoresTheFile()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "second\n");
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.PendingChangesView))
                {
                    PendingChangesView view = (PendingChangesView)window.Sidebar.CurrentView;
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.Tree.Rows.Count > 0);

                    // Undo should bring a.txt back to its committed content, "first\n".
                    view.UndoSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));

                    DialogDriver.WaitFor(() => wk.ReadFile("a.txt") == "first\n");
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.Tree.Rows.Count == 0);
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void PendingChangesShelveKeepsTheChangesAsAShelve()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "shelved\n");
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.PendingChangesView))
                {
                    PendingChangesView view = (PendingChangesView)window.Sidebar.CurrentView;
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.Tree.Rows.Count > 0);
                    view.CommentsText.Text = "for later";

                    view.ShelveSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));

                    // Exactly one shelve must exist in the repository store.
                    DialogDriver.WaitFor(() => StandInServer.Store.Load(wk.RepSpec).Shelves.Count == 1);
                    DialogDriver.RunPendingWork();
                    // Shelving keeps the local edit in the file.
                    Assert.Equal("shelved\n", wk.ReadFile("a.txt"));
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void PendingChangesOptionsHidePrivateFilesFromTheList()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "second\n");
                wk.WriteFile("b.txt", "private\n");
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.PendingChangesView))
                {
                    PendingChangesView view = (PendingChangesView)window.Sidebar.CurrentView;
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.Tree.Rows.Count > 0);
                    // The row count before the change still includes the private b.txt.
                    int before = view.Tree.Rows.Count;

                    DialogDriver.Click(view.OptionsButton);
                    DialogDriver.WaitFor(() => window.Window.OwnedWindows.OfType<PendingChangesOptionsDialog>().Any());
                    PendingChangesOptionsDialog dialog = window.Window.OwnedWindows.OfType<PendingChangesOptionsDialog>().Single();
                    // The private file should disappear from the list once the options are saved.
                    dialog.ShowPrivateFilesCheckBox.IsChecked = false;
                    DialogDriver.Click(dialog.SaveButton);

                    // Fewer rows than before shows that b.txt was hidden.
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.Tree.Rows.Count < before);
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void PendingChangesOptionsReachTheListWhileAnotherRefreshLoads()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                Directory.CreateDirectory(wk.GetPath("docs"));
                wk.WriteFile("docs/b.txt", "private\n");
                // The list starts flat, so a row for the docs folder appears only after the tree
                // option takes effect.
                PlasticGuiConfig.Get().Configuration.CommitViewAsATree = false;
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.PendingChangesView))
                {
                    PendingChangesView view = (PendingChangesView)window.Sidebar.CurrentView;
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.Tree.Rows.Count > 0);

                    // Started without awaiting, so the test can drive the dialog while the call is
                    // still pending.
                    Task change = PendingChangesOptionsDialog.ChangeOptionsAsync(wk.Window, view);
                    PendingChangesOptionsDialog dialog = wk.Driver.GetDialog<PendingChangesOptionsDialog>();
                    dialog.ViewAsATreeCheckBox.IsChecked = true;
                    // The window gets the focus back as the dialog closes: its refresh, with the
                    // status found before the options were saved, is still loading.
                    window.Sidebar.RefreshPendingChangesViews(new PendingChangesStatus(
                        GetStatus.ForWorkspace(wk.WkInfo, GetStatus.DefaultOptions(), null),
                        PlasticGui.Plastic.API.GetPendingMergeLinks(wk.WkInfo)));
                    DialogDriver.Click(dialog.SaveButton);

                    // A PendingChangeFolder row named "docs" shows that the tree option reached
                    // the list despite the earlier refresh.
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating &&
                        view.Tree.Rows.Any(r => (r.Model as PendingChangeFolder)?.Name == "docs"));
                }
            }
        }

        [AvaloniaFact]
        public void AChangeUnderAFolderOfTheTreeOfFoldersReadsItsName()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                Directory.CreateDirectory(wk.GetPath("src"));
                wk.WriteFile("src/main.c", "int x;\n");
                // Tree mode places main.c under a src folder node.
                PlasticGuiConfig.Get().Configuration.CommitViewAsATree = true;
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.PendingChangesView))
                {
                    PendingChangesView view = (PendingChangesView)window.Sidebar.CurrentView;
                    DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating &&
                        view.Tree.Rows.Any(r => r.Model is PendingChangeInfo));

                    // The tree's visual TextBlocks must include the bare file name "main.c".
                    Assert.Contains("main.c", view.Tree.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));
                }
            }
        }

        [AvaloniaFact]
        public void TheExplorerUpdateButtonBringsTheHead()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("b.txt", "new\n");
                StandInServer.Workspaces.Add(wk.WkInfo, new[] { wk.GetPath("b.txt") });
                // The checkin returns the new head id; switching to head - 1 leaves the workspace
                // one changeset behind.
                long head = StandInServer.Workspaces.Checkin(wk.WkInfo, null, "second").ChangesetId;
                StandInServer.Workspaces.SwitchToChangeset(wk.WkInfo, head - 1);
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.ItemsView))
                {
                    ItemsView view = (ItemsView)window.Sidebar.CurrentView;

                    DialogDriver.Click(view.UpdateButton);

                    // The update must move the workspace to the head, which brings back b.txt with
                    // its content.
                    DialogDriver.WaitFor(() => StandInServer.Workspaces.GetMetadata(wk.WkInfo).ChangesetId == head);
                    Assert.Equal("new\n", wk.ReadFile("b.txt"));
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void TheExplorerOpensTheHistoryOfTheSelectedItem()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.ItemsView))
                {
                    ItemsView view = (ItemsView)window.Sidebar.CurrentView;
                    // Two rows are the root and a.txt; IndexPath(0, 0) selects a.txt.
                    DialogDriver.WaitFor(() => view.Tree.Rows.Count == 2);
                    view.Tree.RowSelection.Select(new IndexPath(0, 0));

                    view.Operations.ShowHistory();

                    // The history view is hosted inside the items view's logical tree.
                    HistoryView history = view.GetLogicalDescendants().OfType<HistoryView>().Single();
                    // a.txt has one revision, so one of the history view's grids lists exactly one
                    // row.
                    DialogDriver.WaitFor(() => history.GetLogicalDescendants().OfType<TreeDataGrid>()
                        .Any(tree => tree.Rows.Count == 1));
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void EscapeOnAHistoryRowClosesTheHistoryAndTheWindowGoesOn()
        {
            // Stacked usings dispose the window first, then the fixture.
            using (WorkspaceFixture wk = new WorkspaceFixture())
            using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.ItemsView))
            {
                ItemsView view = (ItemsView)window.Sidebar.CurrentView;
                DialogDriver.WaitFor(() => view.Tree.Rows.Count == 2);
                view.Tree.RowSelection.Select(new IndexPath(0, 0));
                view.Operations.ShowHistory();
                HistoryView history = view.GetLogicalDescendants().OfType<HistoryView>().Single();
                DialogDriver.WaitFor(() => history.GetVisualDescendants().OfType<TreeDataGridRow>().Any());
                TreeDataGridRow row = history.GetVisualDescendants().OfType<TreeDataGridRow>().First();
                // The point is 10 pixels into the row at half its height, turned into window
                // coordinates; Value throws if the translation gives null.
                Point center = row.TranslatePoint(new Point(10, row.Bounds.Height / 2), window.Window).Value;
                // A headless click on the row focuses it, so the Escape below goes to the history
                // grid.
                window.Window.MouseDown(center, MouseButton.Left);
                window.Window.MouseUp(center, MouseButton.Left);

                window.Window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
                DialogDriver.RunPendingWork();

                // Escape must remove the history view while the window stays open.
                Assert.Empty(view.GetLogicalDescendants().OfType<HistoryView>());
                Assert.Empty(wk.Messages);
            }
        }

        [AvaloniaFact]
        public void TheExplorerAnnotatesTheSelectedFile()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.ItemsView))
            {
                ItemsView view = (ItemsView)window.Sidebar.CurrentView;
                DialogDriver.WaitFor(() => view.Tree.Rows.Count == 2);
                view.Tree.RowSelection.Select(new IndexPath(0, 0));

                view.Operations.ShowAnnotate();

                AnnotateView annotate = view.GetLogicalDescendants().OfType<AnnotateView>().Single();
                // The annotate editor must show the single revision's text.
                DialogDriver.WaitFor(() => annotate.GetLogicalDescendants().OfType<TextEditor>()
                    .Any(editor => editor.Text == "first\n"));
                Assert.Empty(wk.Messages);
            }
        }

        [AvaloniaFact]
        public void TheExplorerLocksButtonListsTheLocks()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            using (WindowOnWorkspace window = new WindowOnWorkspace(wk, ViewType.ItemsView))
            {
                Store.Update(wk.RepSpec, data =>
                {
                    // The lock is written straight into the store, without a checkout.
                    data.Locks.Add(new LockData { Path = "/a.txt", Owner = "alice", Date = DateTime.UtcNow });
                    return 0;
                });
                ItemsView view = (ItemsView)window.Sidebar.CurrentView;

                // Raising Click does not toggle the button, so IsChecked is set first.
                view.LocksButton.IsChecked = true;
                view.LocksButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                LocksView locks = view.GetLogicalDescendants().OfType<LocksView>().Single();
                DialogDriver.WaitFor(() => locks.LocksList.Table.Rows.Count == 1);
                Assert.Empty(wk.Messages);
            }
        }

        /// <summary>
        /// The workspace window as the program opens it on a workspace, closed at the end.
        /// </summary>
        class WindowOnWorkspace : IDisposable
        {
            internal PlasticWindow Window { get { return mWindow; } }
            /// <summary>
            /// Read through the panel chain on each access.
            /// </summary>
            internal Sidebar Sidebar { get { return mWindow.WorkspacePanel.WorkspaceView.Sidebar; } }

            internal WindowOnWorkspace(WorkspaceFixture wk, ViewType viewType)
            {
                // The flag is set before the window is constructed, and Dispose resets it.
                WindowHandler.IsUnitTesting = true;
                mWindow = new PlasticWindow(null, null, null, null, null, null, null, new GuiHelpEvents(), null);
                mWindow.Show();
                mWindow.OpenWorkspace(wk.WkInfo, viewType);
                // Runs queued work so the opened view exists before tests read
                // Sidebar.CurrentView.
                DialogDriver.RunPendingWork();
            }

            public void Dispose()
            {
                // Closing first and then running pending work lets the window finish closing
                // before the flag is reset.
                mWindow.Close();
                DialogDriver.RunPendingWork();
                WindowHandler.IsUnitTesting = false;
            }

            readonly PlasticWindow mWindow;
        }
    }
}
