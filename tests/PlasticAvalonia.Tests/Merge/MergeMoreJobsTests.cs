/*
 * UI tests that drive the workspace window in headless Avalonia to start merges from the
 * changesets, labels and branches views, and to use the merge view's conflict actions, options
 * dialog, merge tool and pending-changes undo. Each test builds repository history with the static
 * helpers, opens a window through Open, selects rows, clicks menu items or buttons, and then
 * checks workspace files, summary-panel counters and that the fixture recorded no messages. The
 * history helpers always finish with the workspace on /main, so every merge has /main as its
 * destination. MergeTask and ProcessAll hold the shared flow: open a merge view from /main/task,
 * click Process merges, and wait until that button turns disabled, which marks the end of
 * processing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Merge;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Merge;
using StandInServer;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.Merge.Dialogs.Options;
using PlasticAvalonia.WorkspaceWindow.Views.Merge.DirectoryConflicts;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels;
using XMergeAvalonia;

namespace PlasticAvalonia.Tests.Merge
{
    /// <summary>
    /// The merges the query views' menus start, and the merge view's other actions, in the
    /// workspace window as the program opens it.
    /// </summary>
    [Collection("Home")]
    public class MergeMoreJobsTests
    {
        [AvaloniaFact]
        public void MergeFromAChangesetOfTheChangesetsViewBringsItsBranchUpToIt()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                List<ChangesetInfo> task = CheckinOnTask(fixture, "b.txt", "c.txt");
                PlasticWindow window = Open(fixture, ViewType.ChangesetsView);
                ChangesetsView view = (ChangesetsView)CurrentView(window);

                // The merge runs from task[0], so it should bring b.txt and stop before the
                // changeset that adds c.txt.
                SelectChangesets(view.Table, task[0].ChangesetId);
                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.MergeChangesetMenuOption);

                ProcessAll(window, fixture);
                Assert.Equal("b.txt\n", fixture.ReadFile("b.txt"));
                // c.txt is missing, which shows the merge took history only up to the selected
                // changeset and not the branch head.
                Assert.False(File.Exists(fixture.GetPath("c.txt")));
            }
        }

        [AvaloniaFact]
        public void CherryPickOfAChangesetBringsOnlyItsOwnChanges()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                List<ChangesetInfo> task = CheckinOnTask(fixture, "b.txt", "c.txt");
                PlasticWindow window = Open(fixture, ViewType.ChangesetsView);
                ChangesetsView view = (ChangesetsView)CurrentView(window);

                // task[1] adds only c.txt, while b.txt was added in the changeset before it; a
                // cherry pick must bring the first and leave out the second.
                SelectChangesets(view.Table, task[1].ChangesetId);
                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.CherrypickChangesetMenuOption);

                // ProcessAll returns the merge view the menu opened, so the test can check which
                // merge type the menu chose.
                Assert.Equal(EnumMergeType.ChangesetCherryPick, ProcessAll(window, fixture).MergeType);
                Assert.Equal("c.txt\n", fixture.ReadFile("c.txt"));
                Assert.False(File.Exists(fixture.GetPath("b.txt")));
            }
        }

        [AvaloniaFact]
        public void CherryPickOfAnIntervalBringsTheChangesAfterItsFirstChangeset()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                List<ChangesetInfo> task = CheckinOnTask(fixture, "b.txt", "c.txt", "d.txt");
                PlasticWindow window = Open(fixture, ViewType.ChangesetsView);
                ChangesetsView view = (ChangesetsView)CurrentView(window);

                // Selecting task[2] and task[0] marks an interval over three changesets; the
                // result shows that changes from task[0] (b.txt) are left out while c.txt and
                // d.txt come in.
                SelectChangesets(view.Table, task[2].ChangesetId, task[0].ChangesetId);
                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.CherrypickChangesetIntervalMenuOption);

                ProcessAll(window, fixture);
                Assert.Equal("c.txt\n", fixture.ReadFile("c.txt"));
                Assert.Equal("d.txt\n", fixture.ReadFile("d.txt"));
                Assert.False(File.Exists(fixture.GetPath("b.txt")));
                // Picked changes bring no history: the branch is still to merge.
                Workspaces.Checkin(fixture.WkInfo, null, "picked");
                // Even after the picked changes are checked in, a merge calculation from the task
                // head still finds work to do.
                Assert.False(MergeCalculation.FromChangeset(fixture.WkInfo, task[2].ChangesetId, null).IsAlreadyMerged);
            }
        }

        [AvaloniaFact]
        public void MergeFromALabelBringsTheChangesetItMarks()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                List<ChangesetInfo> task = CheckinOnTask(fixture, "b.txt", "c.txt");
                // The label marks task[0], the changeset that adds only b.txt, so merging from the
                // label must not bring c.txt.
                Repository.CreateLabel(fixture.RepSpec, "BL1", task[0].ChangesetId, null);
                PlasticWindow window = Open(fixture, ViewType.LabelsView);
                LabelsView view = (LabelsView)CurrentView(window);

                // Only BL1 exists, so the view is ready once it shows exactly one row.
                DialogDriver.WaitFor(() => view.Table.Rows != null && view.Table.Rows.Count == 1);
                view.Table.RowSelection.Select(new IndexPath(0));
                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.MergeContextMenuItem);

                ProcessAll(window, fixture);
                Assert.Equal("b.txt\n", fixture.ReadFile("b.txt"));
                Assert.False(File.Exists(fixture.GetPath("c.txt")));
            }
        }

        [AvaloniaFact]
        public void MergeToFromTheBranchesViewChecksTheBranchInOnTheChosenOneWithoutTheWorkspace()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // The saved client setting turns on server-side merge; it goes through
                // ClientConfig, so it is read back by code that loads the config later.
                Codice.Client.Common.ClientConfig config = Codice.Client.Common.ClientConfig.Get();
                Codice.Client.Common.ClientConfigData data = config.GetClientConfigData();
                data.ServerSideMergeEnabled = true;
                config.Save(data);
                CheckinOnTask(fixture, "b.txt");
                PlasticWindow window = Open(fixture, ViewType.BranchesView);
                BranchesView view = (BranchesView)CurrentView(window);

                // Two branches exist here, /main and /main/task; the test selects row 1 as the
                // source and, in the dialog, row 0 as the target, and the checks on /main show the
                // target it expects.
                DialogDriver.WaitFor(() => view.Table.Rows != null && view.Table.Rows.Count == 2);
                view.Table.RowSelection.Select(new IndexPath(1));
                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.MergeToBranchMenuItem);
                BranchesExplorerDialog dialog = GetDialog<BranchesExplorerDialog>(window);
                DialogDriver.WaitFor(() => dialog.Table.Rows != null && dialog.Table.Rows.Count == 2);
                dialog.Table.RowSelection.Select(new IndexPath(0));
                DialogDriver.Click(dialog.OkButton);

                // Waits for /main's head to move past changeset 2, which happens once the server
                // checks the merge result in.
                DialogDriver.WaitFor(() => Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset > 2);
                long head = Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset;
                // The new head's tree holds /b.txt while the workspace file is absent: the merge
                // reached /main on the server without touching the workspace.
                Assert.True(Merges.GetTree(Store.Load(fixture.RepSpec), head).ContainsKey("/b.txt"));
                Assert.False(File.Exists(fixture.GetPath("b.txt")));
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void KeepingTheWorkspaceChangesOfAConflictLeavesTheFileAndSolvesIt()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Both branches change a.txt from the same base, which gives one file conflict.
                Diverge(fixture, "a.txt", "task\n", "main\n");
                MergeView view = MergeTask(fixture);

                MergeViewJobTests.Select(view, "/a.txt");
                ClickMergeViewMenuItem(view,
                    MergeViewTexts.GetMergeKeepingWorkspaceChangesMenuItemText(false, false));

                // "0/1" means none of the one file conflict is left pending.
                DialogDriver.WaitFor(() => view.SummaryPanel.PendingFileConflictsTextBlock.Text == "0/1");
                // Keeping workspace changes leaves /main's content in place.
                Assert.Equal("main\n", fixture.ReadFile("a.txt"));
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void MergingAConflictWithTheToolTakesTheResultSavedInTheMergeWindow()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Diverge(fixture, "a.txt", "task\n", "main\n");
                MergeView view = MergeTask(fixture);

                MergeViewJobTests.Select(view, "/a.txt");
                XMergeWindow tool = null;
                // The class handler catches the merge tool window as soon as it opens; disposing
                // the subscription removes it, so later windows are not caught.
                using (Window.WindowOpenedEvent.AddClassHandler(
                    typeof(XMergeWindow), (sender, e) => tool = (XMergeWindow)sender))
                {
                    ClickMergeViewMenuItem(view,
                        PlasticLocalization.GetString(PlasticLocalization.Name.MergeSelectedFilesMenu));
                    DialogDriver.WaitFor(() => tool != null);
                }
                // Taking the source contributor picks /main/task's line, so saving must leave
                // "task\n" in the workspace.
                tool.TakeContributor(0, XMergeWindow.Contributor.Source);
                DialogDriver.Click(tool.SavePanel.SaveAndExitButton);

                DialogDriver.WaitFor(() => view.SummaryPanel.PendingFileConflictsTextBlock.Text == "0/1");
                Assert.Equal("task\n", fixture.ReadFile("a.txt"));
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void MergeOptionsFromTheViewMakeTheProcessTakeTheSourceOfTheConflicts()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Diverge(fixture, "a.txt", "task\n", "main\n");
                MergeView view = MergeTask(fixture);

                DialogDriver.Click(view.MergeOptionsButton);
                MergeOptionsDialog dialog = GetDialog<MergeOptionsDialog>((Window)TopLevel.GetTopLevel(view));
                // Choosing merge from source makes the later processing resolve the conflict with
                // /main/task's content, so a.txt ends with "task\n".
                dialog.MergeFromSourceRadioButton.IsChecked = true;
                DialogDriver.Click(dialog.SaveButton);
                DialogDriver.Click(view.ProcessMergesButton);

                // The process button turns disabled when processing ends, so this waits for the
                // merge to finish.
                DialogDriver.WaitFor(() => !view.ProcessMergesButton.IsEnabled);
                Assert.Equal("task\n", fixture.ReadFile("a.txt"));
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void MergingAnAlreadyMergedBranchAgainShowsNothingToMergeAndLeavesNoLink()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                CheckinOnTask(fixture, "b.txt");
                MergeView first = MergeTask(fixture);
                // The first merge is processed and checked in, so /main/task is fully merged
                // before the second attempt.
                DialogDriver.Click(first.ProcessMergesButton);
                DialogDriver.WaitFor(() => !first.ProcessMergesButton.IsEnabled);
                Workspaces.Checkin(fixture.WkInfo, null, "merge");

                // The second merge view comes straight from the sidebar as a merge launcher, for
                // the same source branch.
                MergeView view = (MergeView)((IMergeViewLauncher)((PlasticWindow)TopLevel.GetTopLevel(first))
                    .WorkspacePanel.WorkspaceView.Sidebar).MergeFrom(fixture.RepSpec,
                        Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"), EnumMergeType.Merge, false);
                // The summary panel shows the no-changes caption once the calculation finds
                // nothing to apply.
                DialogDriver.WaitFor(() => view.SummaryPanel.ChangesToApplyTextBlock.Text ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeNoChangesToApplyCaption));
                DialogDriver.Click(view.ProcessMergesButton);

                Assert.False(view.ProcessMergesButton.IsEnabled);
                // Processing an empty merge must not record a pending merge link in the workspace
                // metadata.
                Assert.Empty(Workspaces.GetMetadata(fixture.WkInfo).PendingMergeLinks);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void UndoingEveryChangeOfAProcessedMergeDropsItsPendingMergeLink()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Task changes a.txt and main adds c.txt, different files, so the merge has no
                // conflict and processing brings a.txt's change.
                Diverge(fixture, Change(fixture, "a.txt", "task\n"), Change(fixture, "c.txt", "main\n"));
                MergeView merge = MergeTask(fixture);
                DialogDriver.Click(merge.ProcessMergesButton);
                DialogDriver.WaitFor(() => !merge.ProcessMergesButton.IsEnabled);

                PlasticWindow window = (PlasticWindow)TopLevel.GetTopLevel(merge);
                ((IViewSwitcher)window.WorkspacePanel.WorkspaceView.Sidebar).ShowPendingChanges();
                PendingChangesView view = (PendingChangesView)CurrentView(window);
                // The undo must wait until the view has loaded the changes and shows the link;
                // before that there is nothing to undo.
                DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.PendingMergeLinksArea.HasPendingMergeLinks);
                // Raising the split button's Click event runs its main action, which undoes the
                // listed changes.
                view.UndoSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));

                // "first\n" is a.txt's content before the task branch changed it, so the undo has
                // rolled back the merged change.
                DialogDriver.WaitFor(() => fixture.ReadFile("a.txt") == "first\n");
                // Once no rows are left and the view is idle, every change has been undone.
                DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating && view.Tree.Rows.Count == 0);
                Assert.False(view.PendingMergeLinksArea.HasPendingMergeLinks);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void MergeOptionsSavedUnchangedFromTheViewKeepTheAutomaticAncestor()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Diverge(fixture, "a.txt", "task\n", "main\n");
                MergeView view = MergeTask(fixture);

                DialogDriver.Click(view.MergeOptionsButton);
                MergeOptionsDialog dialog = GetDialog<MergeOptionsDialog>((Window)TopLevel.GetTopLevel(view));
                // Saving without touching any option must keep the automatic ancestor.
                DialogDriver.Click(dialog.SaveButton);

                DialogDriver.WaitFor(() => !dialog.IsVisible);
                // The dialog's parameters after saving must not switch to the UBaseMerge strategy.
                Assert.NotEqual(MergeStrategy.UBaseMerge, dialog.Parameters.Strategy);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void EvilTwinIsResolvedByRenamingTheWorkspaceItem()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // b.txt is new on both branches, so two different items share one path, which the
                // panel titles an evil twin.
                Diverge(fixture, "b.txt", "task\n", "main\n");
                MergeView view = MergeTask(fixture);

                DirectoryConflictResolutionPanel panel = SelectDirectoryConflict(view, "/b.txt",
                    PlasticLocalization.Name.EvilTwinConflictTitle, PlasticLocalization.Name.DirectoryConflictRenameAction);
                // The workspace item is renamed to b-main.txt, which frees b.txt for the source
                // item.
                panel.RenameEntry.Text = "b-main.txt";
                DialogDriver.Click(panel.ResolveDirectoryConflictButton);

                Assert.Equal("task\n", fixture.ReadFile("b.txt"));
                Assert.Equal("main\n", fixture.ReadFile("b-main.txt"));
                Assert.Equal("0/1", view.SummaryPanel.PendingDirectoryConflictsTextBlock.Text);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void ChangeDeleteIsResolvedByKeepingTheSourceChange()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Task changes a.txt while main deletes it (null content), which gives a
                // change/delete conflict.
                Diverge(fixture, "a.txt", "task\n", null);
                MergeView view = MergeTask(fixture);

                DirectoryConflictResolutionPanel panel = SelectDirectoryConflict(view, "/a.txt",
                    PlasticLocalization.Name.ChangeDeleteConflictTitle, PlasticLocalization.Name.DirectoryConflictKeepSourceAction);
                DialogDriver.Click(panel.ResolveDirectoryConflictButton);

                Assert.Equal("task\n", fixture.ReadFile("a.txt"));
                Assert.Equal("0/1", view.SummaryPanel.PendingDirectoryConflictsTextBlock.Text);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void MoveDeleteIsResolvedByKeepingTheSourceMove()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Task moves a.txt to c.txt while main deletes a.txt; the conflict is shown at the
                // source's new path.
                Diverge(fixture, Move(fixture, "a.txt", "c.txt"), Change(fixture, "a.txt", null));
                MergeView view = MergeTask(fixture);

                DirectoryConflictResolutionPanel panel = SelectDirectoryConflict(view, "/c.txt",
                    PlasticLocalization.Name.MoveDeleteConflictTitle, PlasticLocalization.Name.DirectoryConflictKeepSourceAction);
                DialogDriver.Click(panel.ResolveDirectoryConflictButton);

                Assert.Equal("first\n", fixture.ReadFile("c.txt"));
                Assert.Equal("0/1", view.SummaryPanel.PendingDirectoryConflictsTextBlock.Text);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void DivergentMoveIsResolvedByMovingTheItemWhereTheSourceDid()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Each branch moves a.txt to a different name; the conflict is listed under the
                // source's name, b.txt.
                Diverge(fixture, Move(fixture, "a.txt", "b.txt"), Move(fixture, "a.txt", "c.txt"));
                MergeView view = MergeTask(fixture);

                DirectoryConflictResolutionPanel panel = SelectDirectoryConflict(view, "/b.txt",
                    PlasticLocalization.Name.DivergentMoveConflictTitle, PlasticLocalization.Name.DirectoryConflictKeepSourceAction);
                // For a selected directory conflict the merge view's menu holds only the item that
                // shows the source.
                ContextMenu menu = OpenMergeViewMenu(view);
                Assert.Equal(new[] { PlasticLocalization.GetString(PlasticLocalization.Name.ViewSourceMenuItem) },
                    AllItems(menu.Items).Select(i => i.Header as string));
                menu.Close();
                DialogDriver.Click(panel.ResolveDirectoryConflictButton);

                Assert.Equal("first\n", fixture.ReadFile("b.txt"));
                // Keeping the source's move takes the item to b.txt and drops the workspace's
                // c.txt.
                Assert.False(File.Exists(fixture.GetPath("c.txt")));
                Assert.Equal("0/1", view.SummaryPanel.PendingDirectoryConflictsTextBlock.Text);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void MovedEvilTwinIsResolvedByRenamingTheWorkspaceItem()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // d.txt is added and checked in on /main first, so the task branch made from
                // /main's head has it as well.
                Change(fixture, "d.txt", "d\n")();
                Workspaces.Checkin(fixture.WkInfo, null, "d");
                // Both branches move different items to c.txt, so two items end up at the same
                // path.
                Diverge(fixture, Move(fixture, "a.txt", "c.txt"), Move(fixture, "d.txt", "c.txt"));
                MergeView view = MergeTask(fixture);

                DirectoryConflictResolutionPanel panel = SelectDirectoryConflict(view, "/c.txt",
                    PlasticLocalization.Name.MovedEvilTwinConflictTitle, PlasticLocalization.Name.DirectoryConflictRenameAction);
                // No new name is typed; the panel's default rename puts the workspace item at
                // c-dst.txt, as the check below shows.
                DialogDriver.Click(panel.ResolveDirectoryConflictButton);

                Assert.Equal("first\n", fixture.ReadFile("c.txt"));
                Assert.Equal("d\n", fixture.ReadFile("c-dst.txt"));
                Assert.Equal("0/1", view.SummaryPanel.PendingDirectoryConflictsTextBlock.Text);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void MoveAddIsResolvedByKeepingTheWorkspaceItem()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Task moves a.txt to c.txt while main adds a new c.txt, so the moved item and the
                // added one meet at one path.
                Diverge(fixture, Move(fixture, "a.txt", "c.txt"), Change(fixture, "c.txt", "added\n"));
                MergeView view = MergeTask(fixture);

                DirectoryConflictResolutionPanel panel = SelectDirectoryConflict(view, "/c.txt",
                    PlasticLocalization.Name.MoveAddConflictTitle, PlasticLocalization.Name.DirectoryConflictKeepDestinationAction);
                DialogDriver.Click(panel.ResolveDirectoryConflictButton);

                Assert.Equal("added\n", fixture.ReadFile("c.txt"));
                Assert.Equal("0/1", view.SummaryPanel.PendingDirectoryConflictsTextBlock.Text);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void MoveOnTheSourceTakesTheDestinationsChangeWithoutAConflict()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // The task branch moves a.txt and main only edits it; the merge applies the move
                // to main's content with no conflict.
                Diverge(fixture, Move(fixture, "a.txt", "b.txt"), Change(fixture, "a.txt", "main\n"));
                PlasticWindow window = (PlasticWindow)TopLevel.GetTopLevel(MergeTask(fixture));

                ProcessAll(window, fixture);
                Assert.Equal("main\n", fixture.ReadFile("b.txt"));
                Assert.False(File.Exists(fixture.GetPath("a.txt")));
            }
        }

        // /main/task and then /main change the file from /main's head (add it when new, delete
        // it for null); the workspace stays on /main.
        static void Diverge(WorkspaceFixture fixture, string file, string onTask, string onMain)
        {
            // Both sides are built with Change, so the content on each side is set by the onTask
            // and onMain arguments.
            Diverge(fixture, Change(fixture, file, onTask), Change(fixture, file, onMain));
        }

        /// <summary>
        /// Both sides are built as actions and run here, between the branch switches, so each
        /// change lands on its own branch.
        /// </summary>
        static void Diverge(WorkspaceFixture fixture, Action onTask, Action onMain)
        {
            // The task branch starts at /main's current head, so both sides share that head as
            // their base.
            Repository.CreateBranch(fixture.RepSpec, "/main/task",
                Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset, null);
            Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
            // The task side is run and checked in first; /main then changes after the branch was
            // made, so the two sides diverge.
            onTask();
            Workspaces.Checkin(fixture.WkInfo, null, "task");
            Workspaces.SwitchToBranch(fixture.WkInfo, "/main");
            onMain();
            Workspaces.Checkin(fixture.WkInfo, null, "main");
        }

        /// <summary>
        /// The change is returned as an action so it runs later, once Diverge has switched to the
        /// right branch.
        /// </summary>
        static Action Change(WorkspaceFixture fixture, string file, string content)
        {
            return () =>
            {
                // The file's existence is read before writing, because after the write it always
                // exists and the add decision would be lost.
                bool existed = File.Exists(fixture.GetPath(file));
                if (content == null)
                    File.Delete(fixture.GetPath(file));
                else
                    fixture.WriteFile(file, content);
                // Only a file that is new and not deleted is added to version control; existing
                // files are just rewritten in place.
                if (content != null && !existed)
                    Workspaces.Add(fixture.WkInfo, new[] { fixture.GetPath(file) });
            };
        }

        static Action Move(WorkspaceFixture fixture, string from, string to)
        {
            // The move goes through the workspace, so version control records it as a move and not
            // as a delete and an add.
            return () => Workspaces.Move(fixture.WkInfo, fixture.GetPath(from), fixture.GetPath(to));
        }

        static MergeView MergeTask(WorkspaceFixture fixture)
        {
            // Any view would do; the branches view only gives a window whose sidebar can launch
            // the merge.
            PlasticWindow window = Open(fixture, ViewType.BranchesView);
            // Merges /main/task into the workspace, which the history helpers leave on /main.
            MergeView view = (MergeView)((IMergeViewLauncher)window.WorkspacePanel.WorkspaceView.Sidebar)
                .MergeFrom(fixture.RepSpec, Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"),
                    EnumMergeType.Merge, false);
            // The calculation runs as queued work; running it here lets the tests read the view's
            // results right away.
            DialogDriver.RunPendingWork();
            return view;
        }

        static DirectoryConflictResolutionPanel SelectDirectoryConflict(
            MergeView view, string path, PlasticLocalization.Name title, PlasticLocalization.Name action)
        {
            // Selecting the path shows that conflict in the view's resolution panel.
            MergeViewJobTests.Select(view, path);
            DirectoryConflictResolutionPanel panel = view.DirectoryConflictResolutionPanel;
            // The title check confirms which kind of directory conflict the panel is showing
            // before an action is chosen.
            Assert.Contains(PlasticLocalization.GetString(title),
                panel.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text));
            // First throws when no radio button carries the wanted action text, so an action the
            // panel does not offer fails the test here.
            RadioButton radio = panel.RadioGroup.First(
                r => (string)r.Content == PlasticLocalization.GetString(action));
            radio.IsChecked = true;
            // Setting IsChecked does not raise Click, so the event is raised by hand for the
            // panel's click handlers to see the choice.
            radio.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            return panel;
        }

        static void ClickMergeViewMenuItem(MergeView view, string header)
        {
            ContextMenu opened = OpenMergeViewMenu(view);
            MenuItem item = AllItems(opened.Items).First(i => i.Header as string == header);
            // The menu is closed before the click; the item object stays usable for the enabled
            // check and the event.
            opened.Close();
            Assert.True(item.IsEnabled);
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        static List<ChangesetInfo> CheckinOnTask(WorkspaceFixture fixture, params string[] files)
        {
            // The branch always starts at changeset 1, and each file's content is its own name
            // followed by a newline, which the tests' checks match.
            Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
            Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
            List<ChangesetInfo> result = new List<ChangesetInfo>();
            foreach (string file in files)
            {
                fixture.WriteFile(file, file + "\n");
                Workspaces.Add(fixture.WkInfo, new[] { fixture.GetPath(file) });
                // The returned list holds one changeset per file, in the order the files were
                // given.
                result.Add(Workspaces.Checkin(fixture.WkInfo, null, file));
            }
            Workspaces.SwitchToBranch(fixture.WkInfo, "/main");
            return result;
        }

        static PlasticWindow Open(WorkspaceFixture fixture, ViewType viewType)
        {
            PlasticWindow window = MergeViewJobTests.OpenWorkspace(fixture, viewType);
            // The fixture closes the window when it is disposed, so no window outlives its test.
            fixture.CloseOnDispose(window);
            return window;
        }

        static Control CurrentView(PlasticWindow window)
        {
            return window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
        }

        // Processes all merges of the merge view the menu opened, until done.
        static MergeView ProcessAll(PlasticWindow window, WorkspaceFixture fixture)
        {
            DialogDriver.RunPendingWork();
            // The merge menu items switch the sidebar to a merge view, so the current view is that
            // view once the queued work has run.
            MergeView view = (MergeView)CurrentView(window);
            DialogDriver.Click(view.ProcessMergesButton);
            // Processing is done once the button turns disabled; the check that no messages were
            // recorded comes after that.
            DialogDriver.WaitFor(() => !view.ProcessMergesButton.IsEnabled);
            Assert.Empty(fixture.Messages);
            return view;
        }

        static void SelectChangesets(TreeDataGrid table, params long[] changesetIds)
        {
            // Only the first id is waited for; once it shows, the rows are loaded, and the other
            // ids are looked up in the same rows.
            DialogDriver.WaitFor(() => table.Rows != null && Enumerable.Range(0, table.Rows.Count).Any(
                i => ((ChangesetInfo)table.Rows[i].Model).ChangesetId == changesetIds[0]));
            foreach (long id in changesetIds)
            {
                // First throws when an id has no row, so a missing changeset fails the test.
                table.RowSelection.Select(new IndexPath(Enumerable.Range(0, table.Rows.Count).First(
                    i => ((ChangesetInfo)table.Rows[i].Model).ChangesetId == id)));
            }
            // Running the queued work lets the view react to the selection before a menu is
            // opened.
            DialogDriver.RunPendingWork();
        }

        // Opens the menu as a right click does, so that it enables its items, and clicks one.
        static void ClickMenuItem(Control table, ContextMenu menu, PlasticLocalization.Name name)
        {
            menu.Open(table);
            MenuItem item = AllItems(menu.Items).First(
                i => i.Header as string == PlasticLocalization.GetString(name));
            menu.Close();
            // An item disabled for the current selection fails the test instead of being clicked.
            Assert.True(item.IsEnabled);
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            // The click's work is queued, so it runs here before the caller checks results.
            DialogDriver.RunPendingWork();
        }

        // Right-clicks the merge view's tree, so that its menu for the selection opens.
        static ContextMenu OpenMergeViewMenu(MergeView view)
        {
            ContextMenu opened = null;
            // A class handler catches whichever context menu opens; the subscription is removed on
            // dispose, and the result is null if no menu opened.
            using (MenuBase.OpenedEvent.AddClassHandler(
                typeof(ContextMenu), (sender, e) => opened = (ContextMenu)sender))
            {
                view.Table.RaiseEvent(new ContextRequestedEventArgs());
                DialogDriver.RunPendingWork();
            }
            return opened;
        }

        static IEnumerable<MenuItem> AllItems(IEnumerable items)
        {
            // Nested items are flattened depth-first, each parent before its children; entries
            // that are not menu items, such as separators, are skipped.
            return items.OfType<MenuItem>().SelectMany(i => new[] { i }.Concat(AllItems(i.Items)));
        }

        static T GetDialog<T>(Window window) where T : Window
        {
            // Waits until the window owns a dialog of type T; Single then fails if there is more
            // than one.
            DialogDriver.WaitFor(() => window.OwnedWindows.OfType<T>().Any());
            return window.OwnedWindows.OfType<T>().Single();
        }
    }
}
