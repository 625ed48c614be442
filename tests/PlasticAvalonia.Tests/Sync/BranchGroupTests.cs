/*
 * Drives the branch group dialog of a secured path from start to finish and checks what it
 * returns. A repository gets two branches from the main head, and a group that already holds task1
 * is applied to a secured path. EditBranchGroupDialog.Show blocks until its dialog closes, so the
 * user's actions are queued in advance. One step clicks Add, one picks task2 in the branch picker,
 * and one removes task1 and confirms. RunSteps feeds these to the UI thread one at a time, each
 * step waiting until its window shows the expected state. The test then checks the names seen
 * after each change, the returned ids and the group once the result is applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.Security;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Security;

namespace PlasticAvalonia.Tests.Sync
{
    [Collection("Home")]
    public class BranchGroupTests
    {
        [AvaloniaFact]
        public void ABranchPickedFromTheWorkspaceRepositoryJoinsTheGroupAndTheSelectedOneLeavesIt()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                StandInServer.ClientConfiguration.Configure("local", "alice");
                RepositorySpec repSpec = driver.CreateRepository("code");
                // Both task branches start from the head changeset of the main branch.
                long root = Plastic.API.GetMainBranch(repSpec).Changeset;
                BranchInfo task1 = StandInServer.Repository.CreateBranch(repSpec, "/main/task1", root, null);
                BranchInfo task2 = StandInServer.Repository.CreateBranch(repSpec, "/main/task2", root, null);
                WorkspaceInfo wkInfo = StandInServer.Workspaces.Create(
                    "wk", Path.Combine(Environment.GetEnvironmentVariable("HOME"), "wk"), repSpec);

                // The group starts with task1 only, so the dialog opens with exactly one row.
                SecuredPathsViewLogic logic = new SecuredPathsViewLogic(repSpec);
                logic.AddSecuredPath("/src");
                SecuredPathInfo group = logic.GetSecuredPaths()[0];
                logic.ApplyBranchGroup(group, new SecuredPathsViewLogic.EditBranchGroupDialogResult
                {
                    BranchIds = new[] { task1.Id }
                });

                List<string> namesAfterAdd = null;
                List<string> namesAfterDelete = null;
                Queue<Func<Action>> steps = new Queue<Func<Action>>();
                // Each step returns null while its window is not ready and an action once it is;
                // the null keeps the step at the head of the queue.
                steps.Enqueue(() =>
                {
                    EditBranchGroupDialog dialog = driver.Owner.OwnedWindows.OfType<EditBranchGroupDialog>().SingleOrDefault();
                    // One row means the dialog has loaded the preset group.
                    if (dialog == null || Names(dialog).Count != 1)
                        return null;
                    return () => ClickButton(dialog, PlasticLocalization.Name.AddButton);
                });
                steps.Enqueue(() =>
                {
                    // The picker is owned by a window below the owner rather than by the owner
                    // itself, so it is searched for recursively. Three rows are expected, for
                    // main, task1 and task2, before a pick is made.
                    BranchesExplorerDialog picker = OwnedWindows(driver.Owner).OfType<BranchesExplorerDialog>().SingleOrDefault();
                    if (picker == null || picker.Table.Rows.Count < 3)
                        return null;
                    return () =>
                    {
                        // Finds task2's row by name, because the picker's row order is not fixed
                        // here.
                        int row = Enumerable.Range(0, picker.Table.Rows.Count)
                            .First(i => ((BranchTreeNode)picker.Table.Rows[i].Model).BranchInfo.Name == "/main/task2");
                        picker.Table.RowSelection.Select(new IndexPath(row));
                        picker.OkButton.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
                    };
                });
                steps.Enqueue(() =>
                {
                    // The edit dialog is expected to stay open while the picker runs. Two rows
                    // mean task2 was added.
                    EditBranchGroupDialog dialog = driver.Owner.OwnedWindows.OfType<EditBranchGroupDialog>().Single();
                    if (Names(dialog).Count != 2)
                        return null;
                    return () =>
                    {
                        // Records the names before and after the delete, then clicks the default
                        // button so that Show returns the result.
                        namesAfterAdd = Names(dialog);
                        TreeDataGrid table = dialog.GetLogicalDescendants().OfType<TreeDataGrid>().Single();
                        table.RowSelection.Select(new IndexPath(namesAfterAdd.IndexOf("/main/task1")));
                        ClickButton(dialog, PlasticLocalization.Name.DeleteButton);
                        namesAfterDelete = Names(dialog);
                        dialog.GetLogicalDescendants().OfType<Button>().Single(b => b.IsDefault)
                            .RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
                    };
                });
                // The steps are posted before Show is called and run inside the frame that Show
                // opens.
                RunSteps(steps, driver.Owner);

                SecuredPathsViewLogic.EditBranchGroupDialogResult result = EditBranchGroupDialog.Show(
                    logic, wkInfo, Plastic.API.GetRepositoryInfo(repSpec), group, new GuiHelpEvents(), driver.Owner);

                // An empty queue shows that every step ran before the time limit.
                Assert.Empty(steps);
                Assert.Equal(new[] { "/main/task1", "/main/task2" }, namesAfterAdd);
                Assert.Equal(new[] { "/main/task2" }, namesAfterDelete);
                Assert.False(result.Canceled);
                Assert.Equal(new[] { task2.Id }, result.BranchIds);

                logic.ApplyBranchGroup(group, result);
                Assert.Equal(new[] { task2.Id }, logic.GetSecuredPaths()[0].BranchIds);
            }
        }

        /// <summary>
        /// Reads the branch names from the dialog's single grid, in row order.
        /// </summary>
        static List<string> Names(Window dialog)
        {
            TreeDataGrid table = dialog.GetLogicalDescendants().OfType<TreeDataGrid>().Single();
            return table.Rows.Select(r => ((BranchInfo)r.Model).Name).ToList();
        }

        /// <summary>
        /// Finds the one button whose text is the localized label and raises its Click event
        /// directly.
        /// </summary>
        static void ClickButton(Window dialog, PlasticLocalization.Name text)
        {
            dialog.GetLogicalDescendants().OfType<Button>()
                .Single(b => (b.Content as string) == PlasticLocalization.GetString(text))
                .RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Pre-order walk: each window comes before the windows it owns, at any depth.
        /// </summary>
        static IEnumerable<Window> OwnedWindows(Window window)
        {
            return window.OwnedWindows.SelectMany(w => new[] { w }.Concat(OwnedWindows(w)));
        }

        // The dialogs run in nested frames of the UI thread, so the user's steps are queued on it:
        // each one acts once its dialog is ready (a click may open the next dialog and only come
        // back when it closes); past the time limit the dialogs are closed.
        static void RunSteps(Queue<Func<Action>> steps, Window owner)
        {
            // The clock limits the total time of all steps, not of each step alone.
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            Action next = null;
            next = () =>
            {
                if (steps.Count == 0)
                    return;

                // Closing the reversed walk shuts owned windows before their owners. Returning
                // without reposting ends the loop, and the leftover steps then fail the test.
                if (watch.ElapsedMilliseconds > 15000)
                {
                    foreach (Window window in OwnedWindows(owner).Reverse().ToList())
                        window.Close();
                    return;
                }

                // Reposting before the step runs keeps the loop alive even when the action blocks
                // in a nested dialog frame. The short sleep slows the polling.
                System.Threading.Thread.Sleep(10);
                Dispatcher.UIThread.Post(next, DispatcherPriority.Background);

                Action act = steps.Peek()();

                if (act == null)
                    return;

                steps.Dequeue();
                act();
            };
            Dispatcher.UIThread.Post(next, DispatcherPriority.Background);
        }
    }
}
