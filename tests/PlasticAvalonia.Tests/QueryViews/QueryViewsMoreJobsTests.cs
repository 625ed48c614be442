/*
 * Opens each query view through OpenView, which comes with the other helpers not declared here
 * through the static using of QueryViewsJobsTests. Each test drives the view as a user would:
 * select a row, pick a context-menu entry by its localized text, fill the dialog that opens and
 * click its button. It then waits with DialogDriver.WaitFor until the table or the repository
 * shows the effect. Deletes that ask a question are answered through the fixture's QuestionAnswer,
 * set before the menu choice. The diff tests catch the DiffWindow with a class handler and close
 * it at the end.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using StandInServer;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels.Dialogs;

using PendingChangesView = PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.PendingChangesView;
using static PlasticAvalonia.Tests.QueryViews.QueryViewsJobsTests;

namespace PlasticAvalonia.Tests.QueryViews
{
    /// <summary>
    /// More menu jobs of the query views, run as the sidebar of a workspace window builds them.
    /// </summary>
    [Collection("Home")]
    public class QueryViewsMoreJobsTests
    {
        [AvaloniaFact]
        public void BranchRenamedFromTheBranchesMenuIsListedUnderItsNewName()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                // The cast holds because OpenView is asked for the branches view type; the other
                // tests pair each cast with its own view type in the same way.
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);

                // Row 1 is taken as /main/task, which the wait below checks by name once the
                // rename has been applied.
                view.Table.RowSelection.Select(new IndexPath(1));
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.RenameBranch);
                InputTextDialog dialog = GetDialog<InputTextDialog>(view);
                dialog.NameEntry.Text = "feature";
                DialogDriver.Click(dialog.OkButton);

                // The count stays at 2, so the rename replaces the row instead of adding one.
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2 && BranchAt(view, 1).BranchName == "/main/feature");
                Assert.Null(Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"));
            }
        }

        [AvaloniaFact]
        public void BranchDeletedFromTheBranchesMenuOnceConfirmedLeavesTheList()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);

                view.Table.RowSelection.Select(new IndexPath(1));
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.DeleteBranch);
                DeleteBranchDialog dialog = GetDialog<DeleteBranchDialog>(view);
                // The delete button is clicked only after the confirmation box is ticked.
                dialog.ConfirmationCheckBox.IsChecked = true;
                DialogDriver.Click(dialog.DeleteButton);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 1);
                Assert.Null(Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"));
            }
        }

        [AvaloniaFact]
        public void HiddenBranchUnhiddenFromTheBranchesMenuIsListedAgain()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                BranchInfo task = Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                // The branch is hidden before the view opens, so only the toggle can show it.
                Repository.SetBranchHidden(fixture.RepSpec, task.Id, true);
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);
                // With the toggle on, the table lists hidden branches alone: 1 row while task is
                // hidden, 0 once it is unhidden, and 2 (main and task) after toggling back.
                ClickToggle(view.ShowHiddenBranchesButton);
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 1);

                view.Table.RowSelection.Select(new IndexPath(0));
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.UnhideBranch);
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 0);

                ClickToggle(view.ShowHiddenBranchesButton);
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2);
            }
        }

        [AvaloniaFact]
        public void ChangesetLabelledFromTheChangesetsMenuGetsTheLabel()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                ChangesetsView view = (ChangesetsView)OpenView(fixture, ViewType.ChangesetsView);

                // The row is chosen by changeset id, not by position.
                SelectChangeset(view, 1);
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.ChangesetLabelMenuOption);
                LabelChangesetDialog dialog = GetDialog<LabelChangesetDialog>(view);
                // Only part of the dialog's sentence is matched, the part that names changeset 1
                // of /main.
                Assert.Contains(dialog.GetLogicalDescendants().OfType<TextBlock>(),
                    t => t.Text != null && t.Text.Contains("changeset 1 of branch /main in"));
                dialog.LabelNameEntry.Text = "BL001";
                DialogDriver.Click(dialog.OkButton);

                DialogDriver.WaitFor(() => Store.Load(fixture.RepSpec).Labels.Any(l => l.Name == "BL001"));
                Assert.Equal(1, Store.Load(fixture.RepSpec).Labels.Single().Changeset);
            }
        }

        [AvaloniaFact]
        public void LabelRenamedFromTheLabelsMenuIsListedUnderItsNewName()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateLabel(fixture.RepSpec, "BL001", 1, null);
                LabelsView view = (LabelsView)OpenView(fixture, ViewType.LabelsView);

                view.Table.RowSelection.Select(new IndexPath(0));
                // Labels use the generic rename and delete entries, unlike branches, which have
                // their own.
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.RenameMenuOption);
                InputTextDialog dialog = GetDialog<InputTextDialog>(view);
                dialog.NameEntry.Text = "BL002";
                DialogDriver.Click(dialog.OkButton);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 1 &&
                    ((MarkerInfo)view.Table.Rows[0].Model).Name == "BL002");
            }
        }

        [AvaloniaFact]
        public void LabelDeletedFromTheLabelsMenuOnceConfirmedLeavesTheList()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateLabel(fixture.RepSpec, "BL001", 1, null);
                LabelsView view = (LabelsView)OpenView(fixture, ViewType.LabelsView);

                view.Table.RowSelection.Select(new IndexPath(0));
                // The answer is set before the menu choice, because the delete asks its question
                // while that choice runs.
                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.DeleteMenuOption);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 0);
                Assert.Empty(Store.Load(fixture.RepSpec).Labels);
            }
        }

        [AvaloniaFact]
        public void LabelAppliedToTheWorkspaceFromTheLabelsMenuLoadsItsChangeset()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // BL001 marks changeset 1, then a second checkin changes a.txt, so applying the
                // label must load changeset 1 and its "first" content again.
                Repository.CreateLabel(fixture.RepSpec, "BL001", 1, null);
                fixture.WriteFile("a.txt", "second\n");
                Workspaces.Checkout(fixture.WkInfo, new[] { fixture.GetPath("a.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "second");
                LabelsView view = (LabelsView)OpenView(fixture, ViewType.LabelsView);

                view.Table.RowSelection.Select(new IndexPath(0));
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.ApplyLabelToWorkspace);

                DialogDriver.WaitFor(() => Workspaces.GetMetadata(fixture.WkInfo).ChangesetId == 1);
                Assert.Equal("first\n", fixture.ReadFile("a.txt"));
            }
        }

        [AvaloniaFact]
        public void ChangesetMovedFromTheChangesetsMenuGoesToTheNewBranch()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                ChangesetsView view = (ChangesetsView)OpenView(fixture, ViewType.ChangesetsView);

                SelectChangeset(view, 1);
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.MoveChangesetMenuOption);
                MoveChangesetsToBranchDialog dialog = GetDialog<MoveChangesetsToBranchDialog>(view);
                dialog.NewBranchEntry.Text = "moved";
                DialogDriver.Click(dialog.OkButton);

                DialogDriver.WaitFor(() => Plastic.API.GetChangesetInfoFromId(fixture.RepSpec, 1).BranchName == "/main/moved");
                // /main's head drops to 0 once its only changeset has moved.
                Assert.Equal(0, Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset);
            }
        }

        [AvaloniaFact]
        public void ChangesetDeletedFromTheChangesetsMenuOnceConfirmedLeavesTheList()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                fixture.WriteFile("a.txt", "second\n");
                Workspaces.Checkout(fixture.WkInfo, new[] { fixture.GetPath("a.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "second");
                // The workspace goes back to changeset 1 before the view opens, so the changeset
                // deleted below, 2, is not the loaded one.
                Workspaces.SwitchToChangeset(fixture.WkInfo, 1);
                ChangesetsView view = (ChangesetsView)OpenView(fixture, ViewType.ChangesetsView);
                Assert.Equal(3, view.Table.Rows.Count);

                SelectChangeset(view, 2);
                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.DeleteChangesetMenuOption);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2);
                Assert.Equal(1, Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset);
            }
        }

        [AvaloniaFact]
        public void ChangesetsOfAHiddenBranchAreListedOnlyWhileHiddenChangesetsAreShown()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                BranchInfo task = Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                fixture.WriteFile("a.txt", "on task\n");
                Workspaces.Checkout(fixture.WkInfo, new[] { fixture.GetPath("a.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "on task");
                Repository.SetBranchHidden(fixture.RepSpec, task.Id, true);
                ChangesetsView view = (ChangesetsView)OpenView(fixture, ViewType.ChangesetsView);

                // With task hidden, its changeset is left out and 2 rows show; the toggle adds it
                // for 3 and removes it again.
                Assert.Equal(2, view.Table.Rows.Count);

                ClickToggle(view.ShowHiddenChangesetsButton);
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 3);

                ClickToggle(view.ShowHiddenChangesetsButton);
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2);
            }
        }

        [AvaloniaFact]
        public void AttributeTypeEditedFromTheAttributesMenuIsListedUnderItsNewName()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateAttributeType(fixture.RepSpec, "status", null);
                AttributesView view = (AttributesView)OpenView(fixture, ViewType.AttributesView);

                view.Table.RowSelection.Select(new IndexPath(0));
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.EditAttributeMenuItem);
                AttributeDataDialog dialog = GetDialog<AttributeDataDialog>(view);
                dialog.NameTextField.Text = "state";
                DialogDriver.Click(dialog.OkButton);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 1 &&
                    ((AttributeInfo)view.Table.Rows[0].Model).Name == "state");
            }
        }

        [AvaloniaFact]
        public void AttributeTypeDeletedFromTheAttributesMenuOnceConfirmedLeavesTheList()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateAttributeType(fixture.RepSpec, "status", null);
                AttributesView view = (AttributesView)OpenView(fixture, ViewType.AttributesView);

                view.Table.RowSelection.Select(new IndexPath(0));
                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;
                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.DeleteAttributeMenuItem);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 0);
                Assert.Empty(Store.Load(fixture.RepSpec).AttributeTypes);
            }
        }

        [AvaloniaFact]
        public void ChangesetCommentEditedInTheDetailsPaneIsSaved()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                ChangesetsView view = (ChangesetsView)OpenView(fixture, ViewType.ChangesetsView);
                SelectChangeset(view, 1);
                ClickToggle(view.DetailsToggleButton);
                // The details pane must hold exactly one CommentsPanel; its text is waited for
                // before editing.
                CommentsPanel comments = view.DetailsView.GetLogicalDescendants().OfType<CommentsPanel>().Single();
                DialogDriver.WaitFor(() => Texts(comments).Contains("first"));

                DialogDriver.Click(comments.EditButton);
                // Single with IsVisible takes the one visible text box and fails if there are none
                // or several.
                TextBox commentBox = comments.GetLogicalDescendants().OfType<TextBox>().Single(t => t.IsVisible);
                commentBox.Text = "first file";
                // The Save button is found by its localized caption.
                DialogDriver.Click(comments.GetLogicalDescendants().OfType<Button>().Single(
                    b => b.Content as string == PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton)));

                DialogDriver.WaitFor(() => Plastic.API.GetChangesetInfoFromId(fixture.RepSpec, 1).Comment == "first file");
            }
        }

        [AvaloniaFact]
        public void ShelveAppliedFromTheShelvesViewBringsItsChangesBack()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                fixture.WriteFile("a.txt", "shelved\n");
                // a.txt is shelved and its change undone, so the shelve holds the only copy of
                // "shelved".
                ChangesetInfo shelve = Workspaces.Shelve(fixture.WkInfo, new List<string> { fixture.GetPath("a.txt") }, "try");
                Workspaces.Undo(fixture.WkInfo, null);
                PendingChangesView view = (PendingChangesView)OpenView(fixture, ViewType.PendingChangesView);
                // The shelves view is opened by raising the menu item's Click event; ShelvesView
                // can be null until then, hence the null check in the wait.
                view.ToggleShelvesViewMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                DialogDriver.WaitFor(() => view.ShelvesView != null && view.ShelvesView.ShelvesList.Table.Rows.Count == 1);

                PlasticWindow window = (PlasticWindow)TopLevel.GetTopLevel(view);

                view.ShelvesView.ShelvesList.SelectShelve(shelve);
                DialogDriver.Click(view.ShelvesView.ApplyButton);

                // Applying the shelve makes the sidebar show a MergeView, and a.txt is checked
                // only after its process button is clicked.
                MergeView merge = (MergeView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                DialogDriver.Click(merge.ProcessMergesButton);
                DialogDriver.WaitFor(() => fixture.ReadFile("a.txt") == "shelved\n");
            }
        }

        [AvaloniaFact]
        public void LabelCreatedFromTheLabelsMenuGoesOnTheChangesetPickedInTheChangesetExplorer()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                fixture.WriteFile("a.txt", "second\n");
                Workspaces.Checkout(fixture.WkInfo, new[] { fixture.GetPath("a.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "second");
                LabelsView view = (LabelsView)OpenView(fixture, ViewType.LabelsView);

                ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.CreateLabel);
                CreateLabelDialog dialog = GetDialog<CreateLabelDialog>(view);
                // After two checkins, the dialog proposes changeset 2; the explorer is then used
                // to pick 1 instead.
                Assert.Equal("2", dialog.ChangesetEntry.Text);
                DialogDriver.Click(dialog.ExploreChangesetsButton);
                DialogDriver.WaitFor(() => dialog.OwnedWindows.OfType<ChangesetExplorerDialog>().Any());
                ChangesetExplorerDialog explorer = dialog.OwnedWindows.OfType<ChangesetExplorerDialog>().Single();
                DialogDriver.RunPendingWork();
                // The explorer row is found by changeset id in its items.
                explorer.Table.RowSelection.Select(new IndexPath(explorer.Table.Source.Items.ToList()
                    .FindIndex(c => ((ChangesetInfo)c).ChangesetId == 1)));
                DialogDriver.Click(explorer.OkButton);

                // The picked changeset reaches the entry only after the explorer's OK click, so
                // the entry is waited for.
                DialogDriver.WaitFor(() => dialog.ChangesetEntry.Text == "1");
                dialog.LabelNameEntry.Text = "BL001";
                DialogDriver.Click(dialog.CreateButton);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 1);
                Assert.Equal(1, ((MarkerInfo)view.Table.Rows[0].Model).Changeset);
            }
        }

        [AvaloniaFact]
        public void BranchPickedToDiffWithFromTheBranchesMenuOpensTheirDiff()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                fixture.WriteFile("a.txt", "on task\n");
                Workspaces.Checkout(fixture.WkInfo, new[] { fixture.GetPath("a.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "on task");
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);

                view.Table.RowSelection.Select(new IndexPath(1));
                DiffWindow diffWindow = null;
                // AddClassHandler returns a disposable, so the handler lives only for the steps
                // inside the using; it records the first DiffWindow that opens.
                using (Window.WindowOpenedEvent.AddClassHandler(
                    typeof(DiffWindow), (sender, e) => diffWindow = (DiffWindow)sender))
                {
                    ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.DiffWithAnotherBranch);
                    BranchesExplorerDialog explorer = GetDialog<BranchesExplorerDialog>(view);
                    DialogDriver.WaitFor(() => explorer.Table.Rows.Count == 2);
                    // Row 0 of the explorer is diffed against the task branch selected in the
                    // view; the diff must list one item, the a.txt change made on task.
                    explorer.Table.RowSelection.Select(new IndexPath(0));
                    DialogDriver.Click(explorer.OkButton);

                    DialogDriver.WaitFor(() => diffWindow != null && diffWindow.DiffView.DiffTreeView.ItemCount == 1);
                }
                // The diff window is closed so that it does not stay open after the test.
                diffWindow.Close();
            }
        }

        [AvaloniaFact]
        public void LabelPickedToDiffWithFromTheLabelsMenuOpensTheirDiff()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                fixture.WriteFile("a.txt", "second\n");
                Workspaces.Checkout(fixture.WkInfo, new[] { fixture.GetPath("a.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "second");
                Repository.CreateLabel(fixture.RepSpec, "BL001", 1, null);
                Repository.CreateLabel(fixture.RepSpec, "BL002", 2, null);
                LabelsView view = (LabelsView)OpenView(fixture, ViewType.LabelsView);

                view.Table.RowSelection.Select(new IndexPath(0));
                DiffWindow diffWindow = null;
                using (Window.WindowOpenedEvent.AddClassHandler(
                    typeof(DiffWindow), (sender, e) => diffWindow = (DiffWindow)sender))
                {
                    ChooseFromContextMenu(view.Table, view.Menu, PlasticLocalization.Name.DiffWithAnotherLabel);
                    LabelExplorerDialog explorer = GetDialog<LabelExplorerDialog>(view);
                    TreeDataGrid table = explorer.GetLogicalDescendants().OfType<TreeDataGrid>().Single();
                    DialogDriver.WaitFor(() => table.Rows.Count == 2);
                    // Row 1 of the explorer is the other label; the diff between changesets 1 and
                    // 2 must list one item, for a.txt.
                    table.RowSelection.Select(new IndexPath(1));
                    DialogDriver.Click(explorer.GetLogicalDescendants().OfType<Button>().Single(
                        b => b.Content as string == PlasticLocalization.GetString(PlasticLocalization.Name.OkButton)));

                    DialogDriver.WaitFor(() => diffWindow != null && diffWindow.DiffView.DiffTreeView.ItemCount == 1);
                }
                diffWindow.Close();
            }
        }

        /// <summary>
        /// FindIndex gives -1 when no item has the id, and that -1 then goes into the selected
        /// IndexPath.
        /// </summary>
        static void SelectChangeset(ChangesetsView view, long changesetId)
        {
            int row = view.Table.Source.Items.ToList().FindIndex(c => ((ChangesetInfo)c).ChangesetId == changesetId);
            view.Table.RowSelection.Select(new IndexPath(row));
        }

        // Opens the view's context menu as a right click does, so that it updates its items.
        static void ChooseFromContextMenu(Control table, ContextMenu menu, PlasticLocalization.Name name)
        {
            // menu.Close runs before the click, so the item's action runs with the menu shut; a
            // header that is not found leaves item null, and RaiseEvent then throws.
            table.RaiseEvent(new ContextRequestedEventArgs());
            MenuItem item = Find(menu.Items, PlasticLocalization.GetString(name));
            menu.Close();
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            DialogDriver.RunPendingWork();
        }

        // Submenus hold their items unopened: looks in them too.
        static MenuItem Find(IEnumerable<object> items, string header)
        {
            // Depth-first: each item's own header is compared before its submenu is searched, so
            // the first match in menu order wins; entries that are not MenuItem are skipped.
            foreach (MenuItem item in items.OfType<MenuItem>())
            {
                if (item.Header as string == header)
                    return item;

                MenuItem found = Find(item.Items, header);
                if (found != null)
                    return found;
            }

            // Reached when no header matches at any depth.
            return null;
        }
    }
}
