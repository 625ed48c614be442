/*
 * Tests SyncViewDetailsTable without a window. A ProgressWindow records the replication it
 * triggers. The first test reads back a saved sync view, excludes one of its two outgoing branches
 * and pushes the rest. The second test pushes to another server where one branch clashes, skips
 * the failure and lets the other branch go on. CheckinOnNewBranch builds the branches. Rows and
 * Describe turn the tree into text. RunUntil pumps the UI thread until the view's background
 * updates have arrived. mLastRows supplies the row dump that RunUntil prints when it fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Sync;
using PlasticGui.WorkspaceWindow.Sync.Details;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Sync;

namespace PlasticAvalonia.Tests.Sync
{
    [Collection("Home")]
    public class SyncViewTests
    {
        [AvaloniaFact]
        public void TheTargetShowsTheOutgoingBranchesAndPushAllReplicatesTheOnesNotExcluded()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                StandInServer.ClientConfiguration.Configure("local", "alice");
                RepositorySpec source = driver.CreateRepository("source");
                RepositorySpec target = driver.CreateRepository("target");
                // Each branch gets its own checkin, which makes both of them outgoing to the
                // target.
                CheckinOnNewBranch(source, "/main/task", "task.txt");
                CheckinOnNewBranch(source, "/main/other", "other.txt");

                SyncView syncView = new SyncView("backup");
                SyncReplicationSource replicationSource = new SyncReplicationSource(syncView, source);
                syncView.ReplicationSources.Add(replicationSource);
                replicationSource.Targets.Add(new SyncReplicationTarget(replicationSource, target));
                SyncViewDataStore.SaveSyncView(syncView);

                ProgressWindow window = new ProgressWindow();
                SyncViewDetailsTable table = new SyncViewDetailsTable(window, new Panel(), new Buttons());
                // Set before any waiting, so that a timeout reports this table's rows.
                mLastRows = () => string.Join(" | ", Rows(table.Tree));
                table.FillTable(SyncViewDataStore.ReadSyncViews().Single(), true, new ContentView());
                RunUntil(() => Rows(table.Tree).Contains("/main/other"));

                // The expected order is source, target, the outgoing category with its count, and
                // then the branches in the order they were created.
                Assert.Equal(
                    new[] { "source@local", "target@local", "Outgoing (2)", "/main/task", "/main/other" },
                    Rows(table.Tree));

                table.Tree.RowSelection.Select(table.Tree.Rows.RowIndexToModelIndex(Rows(table.Tree).IndexOf("/main/other")));
                table.ExcludeBranch();
                // Either outcome means the exclusion has been applied: the branch has left the
                // list, or an excluded category is shown.
                RunUntil(() => !Rows(table.Tree).Contains("/main/other") || Rows(table.Tree).Contains("Excluded (1)"));

                // The exclusion is written to the stored sync view, not just shown in the table.
                Assert.Single(SyncViewDataStore.ReadSyncViews().Single().ReplicationSources[0].Targets[0].ExcludedBranches);
                RunUntil(() => Rows(table.Tree).Contains("Outgoing (1)"));

                table.Tree.RowSelection.Clear();
                // PushAll acts on the selected row, so the target row is selected alone.
                table.Tree.RowSelection.Select(table.Tree.Rows.RowIndexToModelIndex(Rows(table.Tree).IndexOf("target@local")));
                table.PushAll();
                RunUntil(() => window.IsReplicationFinished);

                Assert.Null(window.EndStatus);
                Assert.NotNull(StandInServer.Repository.FindBranch(StandInServer.Store.Load(target), "/main/task"));
                // The excluded branch must not have been replicated.
                Assert.Null(StandInServer.Repository.FindBranch(StandInServer.Store.Load(target), "/main/other"));
            }
        }

        [AvaloniaFact]
        public void ABranchThatFailsToReplicateToAnotherServerCanBeSkippedAndTheRestGoOn()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                StandInServer.ClientConfiguration.Configure("local", "alice");
                RepositorySpec source = driver.CreateRepository("source");
                StandInServer.Store.CreateServer("remote");
                RepositorySpec target = StandInServer.Store.CreateRepository("remote", "target").GetRepSpec();
                CheckinOnNewBranch(source, "/main/a", "a.txt");
                CheckinOnNewBranch(source, "/main/b", "b.txt");
                // The target server already has an unrelated /main/a, so replicating /main/a fails
                // while /main/b does not.
                BranchInfo otherA = StandInServer.Repository.CreateBranch(
                    target, "/main/a", Plastic.API.GetMainBranch(target).Changeset, null);

                SyncView syncView = new SyncView("remote");
                SyncReplicationSource replicationSource = new SyncReplicationSource(syncView, source);
                syncView.ReplicationSources.Add(replicationSource);
                replicationSource.Targets.Add(new SyncReplicationTarget(replicationSource, target));

                ProgressWindow window = new ProgressWindow();
                SyncViewDetailsTable table = new SyncViewDetailsTable(window, new Panel(), new Buttons());
                mLastRows = () => string.Join(" | ", Rows(table.Tree));
                // This view is never saved; it is passed to the table directly.
                table.FillTable(syncView, false, new ContentView());
                RunUntil(() => Rows(table.Tree).Contains("Outgoing (2)"));

                table.Tree.RowSelection.Select(table.Tree.Rows.RowIndexToModelIndex(Rows(table.Tree).IndexOf("target@remote")));
                table.PushAll();
                RunUntil(() => window.IsReplicationFinished);

                Assert.NotNull(window.EndStatus.ErrorException);
                Assert.True(window.ReplicationOperation.IsSkipOptionAvailable());

                window.ReplicationOperation.Skip();
                // IsReplicationFinished stays true from the failed run until the next run starts.
                // The null end status is what shows that the run after the skip has finished.
                RunUntil(() => window.IsReplicationFinished && window.EndStatus == null);

                StandInServer.RepositoryData data = StandInServer.Store.Load(target);
                // The unrelated branch keeps its GUID, so the skip left it alone, and /main/b
                // still arrived.
                Assert.Equal(otherA.GUID, StandInServer.Repository.FindBranch(data, "/main/a").GUID);
                Assert.NotNull(StandInServer.Repository.FindBranch(data, "/main/b"));
            }
        }

        static void CheckinOnNewBranch(RepositorySpec repSpec, string branch, string file)
        {
            // Workspace name and path both come from the file name, so every call needs a
            // different file.
            string wkPath = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "wk-" + file);
            WorkspaceInfo wkInfo = StandInServer.Workspaces.Create("wk-" + file, wkPath, repSpec);
            // Branches off the main branch's changeset and switches the workspace to the new
            // branch, so the checkin lands on that branch.
            StandInServer.Repository.CreateBranch(repSpec, branch, Plastic.API.GetMainBranch(repSpec).Changeset, null);
            StandInServer.Workspaces.SwitchToBranch(wkInfo, branch);
            File.WriteAllText(Path.Combine(wkPath, file), "content of " + file);
            StandInServer.Workspaces.Add(wkInfo, new[] { Path.Combine(wkPath, file) });
            StandInServer.Workspaces.Checkin(wkInfo, new[] { Path.Combine(wkPath, file) }, "add " + file);
        }

        internal static List<string> Rows(TreeDataGrid tree)
        {
            return tree.Rows.Select(r => Describe((IPlasticTreeNode)r.Model)).ToList();
        }

        static string Describe(IPlasticTreeNode node)
        {
            if (node is SyncReplicationSourceCategory)
                return ((SyncReplicationSourceCategory)node).SyncReplicationSource.Repository.ToString();
            if (node is SyncReplicationTargetCategory)
                return ((SyncReplicationTargetCategory)node).SyncReplicationTarget.Repository.ToString();
            if (node is PendingBranchCategory)
                return ((PendingBranchCategory)node).GetHeaderText();
            if (node is ExcludedBranchCategory)
                return ((ExcludedBranchCategory)node).GetHeaderText();
            if (node is PendingBranchInfo)
                return ((PendingBranchInfo)node).PendingBranch.Branch.Name;
            if (node is ExcludedBranch)
                return "excluded " + ((ExcludedBranch)node).Branch.Name;
            // Any node of a type not listed above is cast to Status, and the cast throws if it is
            // not a Status either.
            return ((Status)node).Message;
        }

        // The view's calculations report through dispatcher timers, so the UI thread's loop runs
        // (timers included) until the condition holds.
        internal static void RunUntil(Func<bool> condition)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // Pumps in slices of up to 50 ms, stopping as soon as the condition holds or 10,000 ms
            // have passed, which is at most about 200 slices.
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                CancellationTokenSource cts = new CancellationTokenSource(50);
                Dispatcher.UIThread.MainLoop(cts.Token);
            }

            // The condition is checked once more after the loop, so a late success still passes. A
            // failure prints the last row dump.
            Assert.True(condition(), "The view did not get there in time: " + mLastRows());
        }

        /// <summary>
        /// This field is static, so it keeps whichever table a test set last. Callers that never
        /// set it get the table of an earlier test, or no rows at all.
        /// </summary>
        internal static Func<string> mLastRows = () => string.Empty;

        /// <summary>
        /// The table requires these callbacks. The tests check rows and progress instead, so the
        /// callbacks do nothing.
        /// </summary>
        class Buttons : SyncViewDetailsTable.IPushPullButtons
        {
            void SyncViewDetailsTable.IPushPullButtons.UpdateButtonsEnablement()
            {
            }
        }

        class ContentView : SyncViewDetailsTable.IShowContentView
        {
            void SyncViewDetailsTable.IShowContentView.ShowEmptyStatePanel()
            {
            }

            void SyncViewDetailsTable.IShowContentView.ShowContentPanel()
            {
            }
        }
    }
}
