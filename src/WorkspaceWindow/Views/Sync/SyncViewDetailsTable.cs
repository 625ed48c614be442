/*
 * Drives the sync view's details tree. The tree holds replication sources, their targets, and each
 * target's outgoing, incoming and excluded branch categories, with multiple selection. Menu and
 * button actions become branch replication runs. Sync status and excluded-branch lists are
 * computed lazily: expanding a target or excluded row whose status is NotCalculated marks it
 * Calculating, launches a background calculator, and starts a 100 ms dispatcher timer. The timer
 * polls for finished results, fills the nodes, and stops once nothing is running or waiting.
 * FillTable must run before any method that reads mSyncViewTree, and Dispose unhooks the tree
 * events that BuildComponents registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;

using Codice.Client.Common.Threading;
using Codice.CM.Common.Replication;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Replication;
using PlasticGui.WorkspaceWindow.Sync;
using PlasticGui.WorkspaceWindow.Sync.Details;

namespace PlasticAvalonia.WorkspaceWindow.Views.Sync
{
    /// <summary>
    /// Serves as the operations handler for SyncViewDetailsMenu. Each menu action reads the current
    /// tree selection, turns it into BranchReplicationData entries or exclusion changes, and
    /// applies them.
    /// </summary>
    internal class SyncViewDetailsTable : ISyncViewDetailsMenuOperations
    {
        /// <summary>
        /// Supplied by the owner so push/pull button enablement can be recomputed;
        /// PopulateSyncStatus calls it after every target whose status result is applied.
        /// </summary>
        internal interface IPushPullButtons
        {
            void UpdateButtonsEnablement();
        }

        /// <summary>
        /// Lets FillTable switch the owner between an empty-state panel and the tree, depending on
        /// whether the filled tree has any rows.
        /// </summary>
        internal interface IShowContentView
        {
            void ShowEmptyStatePanel();
            void ShowContentPanel();
        }

        internal Avalonia.Controls.TreeDataGrid Tree
        {
            get { return mDetailsTree.Tree; }
        }

        internal FilterEntry FilterEntry
        {
            get { return mFilterEntry; }
        }

        /// <summary>
        /// BuildComponents must run first because it creates mDetailsTree and mFilterEntry. The
        /// menu is built last, with this object as the handler of its operations.
        /// </summary>
        internal SyncViewDetailsTable(
            IWorkspaceWindow window,
            Control syncReplicationView,
            IPushPullButtons pushPullButtons)
        {
            mWindow = window;
            mPushPullButtons = pushPullButtons;

            BuildComponents(syncReplicationView);

            mDetailsTreeMenu = new SyncViewDetailsMenu(this);
        }

        public SelectedSyncViewDetailsGroupInfo GetSelectedSyncViewDetailsGroupInfo()
        {
            return SyncViewDetailsTreeSelection.GetSelectedSyncViewDetailsGroupInfo(mDetailsTree);
        }

        /// <summary>
        /// Every selected node is cast to SyncReplicationTargetCategory by the foreach, so this
        /// expects only target rows to be selected. Each one is collapsed, reset and re-expanded.
        /// </summary>
        public void RefreshSelectedReplicationTarget()
        {
            foreach (SyncReplicationTargetCategory target in mDetailsTree.GetSelectedNodes())
            {
                RefreshReplicationTarget(mDetailsTree, target);
            }
        }

        /// <summary>
        /// Only selected targets with Normal status take part; targets that are not calculated,
        /// still calculating, in error or up to date are skipped. For one target with 2 outgoing
        /// and 3 incoming pending branches, this builds 5 entries, pushes before pulls, all in a
        /// single replication run.
        /// </summary>
        public void SyncAll()
        {
            var replicationDatas = new List<BranchReplicationData>();

            foreach (SyncReplicationTargetCategory target in mDetailsTree.GetSelectedNodes())
            {
                if (target.Status.Type != StatusType.Normal)
                    continue;

                replicationDatas.AddRange(BuildBranchReplicationDatas(
                    target.SyncReplicationTarget,
                    target.OutgoingCategory.GetAllPendingBranches(),
                    ReplicationType.Push));

                replicationDatas.AddRange(BuildBranchReplicationDatas(
                    target.SyncReplicationTarget,
                    target.IncomingCategory.GetAllPendingBranches(),
                    ReplicationType.Pull));
            }

            LaunchReplication(mWindow, replicationDatas);
        }

        /// <summary>
        /// One-direction variant of SyncAll with the same selection and Normal-status rules; see
        /// ReplicateAll.
        /// </summary>
        public void PushAll()
        {
            ReplicateAll(mWindow, mDetailsTree, ReplicationType.Push);
        }

        public void PullAll()
        {
            ReplicateAll(mWindow, mDetailsTree, ReplicationType.Pull);
        }

        /// <summary>
        /// Uses only pending branches individually selected under outgoing categories, grouped by
        /// their target.
        /// </summary>
        public void PushBranch()
        {
            ReplicateBranch(mWindow, mDetailsTree, ReplicationType.Push);
        }

        public void PullBranch()
        {
            ReplicateBranch(mWindow, mDetailsTree, ReplicationType.Pull);
        }

        /// <summary>
        /// The node to select afterwards is computed before any branch moves, while the selection
        /// still matches the rows the user picked.
        /// </summary>
        public void ExcludeBranch()
        {
            IPlasticTreeNode nodeToSelect =
                SyncViewDetailsTreeSelection.GetNodeToSelectAfterIncludeOrExclude(mDetailsTree);

            // Both gathers selected pending branches from outgoing and incoming categories alike.
            Dictionary<SyncReplicationTargetCategory, List<PendingBranchInfo>> targetsAndPendingBranches =
                SyncViewDetailsTreeSelection.GetSelectedPendingBranchesPerTarget(
                    mDetailsTree,
                    SelectedCategoryType.Both);

            SyncView syncView = null;

            foreach (SyncReplicationTargetCategory targetCategory in targetsAndPendingBranches.Keys)
            {
                List<PendingBranchInfo> pendingBranchesInfo = targetsAndPendingBranches[targetCategory];

                var pendingBranches = new List<PendingBranch>();
                foreach (PendingBranchInfo pendingBranchInfo in pendingBranchesInfo)
                    pendingBranches.Add(pendingBranchInfo.PendingBranch);

                // The calculator records the exclusion and returns the ExcludedBranch entries to
                // list under the target's excluded category.
                List<ExcludedBranch> excludedBranches = mExcludedBranchesCalculator.AddExcludeBranches(
                    targetCategory.SyncReplicationTarget,
                    pendingBranches);

                // The whole selected list is passed to both categories, whichever one each branch
                // was selected under.
                targetCategory.OutgoingCategory.RemovePendingBranches(pendingBranchesInfo);
                targetCategory.IncomingCategory.RemovePendingBranches(pendingBranchesInfo);
                // The count is read after AddExcludeBranches so it reflects this exclusion.
                targetCategory.ExcludedCategory.UpdateForcedExcludedBranchesCount(
                    mExcludedBranchesCalculator.GetNumExcludedBranches(targetCategory.SyncReplicationTarget));
                targetCategory.ExcludedCategory.AddExcludedBranches(excludedBranches);

                // Collapses the target, resets it to NotCalculated, and re-expands it so its sync
                // status is calculated again.
                RefreshReplicationTarget(mDetailsTree, targetCategory);

                // Also relaunches the excluded-branch calculation for this target.
                UpdateExcludedBranches(targetCategory.ExcludedCategory);

                // Each iteration overwrites syncView, so the SyncView of the last processed target
                // is the one saved. It stays null when nothing was selected, which skips both
                // selection and save.
                syncView = targetCategory.SyncReplicationTarget.SyncView;
            }

            if (syncView == null)
                return;

            // Keys holds at least one entry here, since syncView was only set inside the loop.
            SyncViewDetailsTreeSelection.SelectNodeAfterIncludeOrExclude(
                mDetailsTree,
                nodeToSelect,
                targetsAndPendingBranches.Keys.First());

            SyncViewDataStore.SaveSyncView(syncView);
        }

        /// <summary>
        /// Mirror of ExcludeBranch. Selected excluded branches are released in the calculator and
        /// removed from the excluded category. They are not added back to the pending categories
        /// directly; the target refresh recalculates those.
        /// </summary>
        public void IncludeBranch()
        {
            IPlasticTreeNode nodeToSelect =
                SyncViewDetailsTreeSelection.GetNodeToSelectAfterIncludeOrExclude(mDetailsTree);

            Dictionary<SyncReplicationTargetCategory, List<ExcludedBranch>> targetsAndExcludedBranches =
                SyncViewDetailsTreeSelection.GetSelectedExcludedBranchesPerTarget(mDetailsTree);

            SyncView syncView = null;

            foreach (SyncReplicationTargetCategory targetCategory in targetsAndExcludedBranches.Keys)
            {
                List<ExcludedBranch> excludedBranches =
                    targetsAndExcludedBranches[targetCategory];

                mExcludedBranchesCalculator.IncludeBranches(targetCategory.SyncReplicationTarget, excludedBranches);

                targetCategory.ExcludedCategory.UpdateForcedExcludedBranchesCount(
                    mExcludedBranchesCalculator.GetNumExcludedBranches(targetCategory.SyncReplicationTarget));
                targetCategory.ExcludedCategory.RemoveExcludedBranches(excludedBranches);

                RefreshReplicationTarget(mDetailsTree, targetCategory);

                UpdateExcludedBranches(targetCategory.ExcludedCategory);

                syncView = targetCategory.SyncReplicationTarget.SyncView;
            }

            if (syncView == null)
                return;

            SyncViewDetailsTreeSelection.SelectNodeAfterIncludeOrExclude(
                mDetailsTree,
                nodeToSelect,
                targetsAndExcludedBranches.Keys.First());

            SyncViewDataStore.SaveSyncView(syncView);
        }

        /// <summary>
        /// Unhooks the three handlers registered in BuildComponents through the same
        /// mEventExceptionsCatcher, then disposes the filter, tree and menu.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetRowExpandingEvent(
                 mDetailsTree.Source,
                 Tree_RowExpanding);

            mEventExceptionsCatcher.UnsetKeyDownEvent(mDetailsTree.Tree, Tree_KeyDown);

            mEventExceptionsCatcher.RemoveHandler(
                mDetailsTree.Tree, Control.ContextRequestedEvent, Tree_ContextRequested);

            mFilterEntry.Dispose();

            mDetailsTree.Dispose();

            mDetailsTreeMenu.Dispose();
        }

        internal SyncReplicationSource GetSelectedSyncReplicationSource()
        {
            return SyncViewDetailsTreeSelection.GetSelectedSyncReplicationSource(mDetailsTree);
        }

        internal SyncReplicationTarget GetSelectedSyncReplicationTarget()
        {
            return SyncViewDetailsTreeSelection.GetSelectedSyncReplicationTarget(mDetailsTree);
        }

        /// <summary>
        /// Rebuilds the model from scratch on every call, so statuses calculated on the previous
        /// tree are discarded. Rows.Count is read after filling with the current filter, and zero
        /// rows shows the empty-state panel instead of the tree.
        /// </summary>
        internal void FillTable(
            SyncView syncView,
            bool showExcludedBranches,
            IShowContentView showContentView)
        {
            mSyncViewTree = SyncViewTree.BuildTree(syncView, showExcludedBranches);

            mDetailsTree.FillItemsAndSelectRows(mSyncViewTree, null, mFilterEntry.GetFilter());

            if (mDetailsTree.Tree.Rows.Count == 0)
            {
                showContentView.ShowEmptyStatePanel();
                return;
            }

            showContentView.ShowContentPanel();
        }

        /// <summary>
        /// Collapsing and then expanding every source re-expands its rows. When
        /// shouldRefreshContents is true, every target is also reset to NotCalculated and
        /// re-expanded so all statuses are recalculated.
        /// </summary>
        internal void RefreshAllReplicationTargets(bool shouldRefreshContents)
        {
            CollapseReplicationSources(mDetailsTree, mSyncViewTree);
            ExpandReplicationSources(mDetailsTree, mSyncViewTree);

            if (shouldRefreshContents)
                RefreshContentsInAllReplicationTargets(mDetailsTree, mSyncViewTree);
        }

        /// <summary>
        /// Ignores the selection: it walks every target returned by GetTargetCategories and uses
        /// GetCurrentPendingBranches rather than GetAllPendingBranches.
        /// </summary>
        internal void PushVisibleBranches()
        {
            ReplicateVisibleBranches(mWindow, mSyncViewTree, ReplicationType.Push);
        }

        internal void PullVisibleBranches()
        {
            ReplicateVisibleBranches(mWindow, mSyncViewTree, ReplicationType.Pull);
        }

        /// <summary>
        /// Updates every target category, then reapplies the filter so the rows reflect the new
        /// visibility.
        /// </summary>
        internal void ChangeExcludedBranchesVisibility(bool showExcludedBranches)
        {
            foreach (SyncReplicationTargetCategory targetCategory in
                     FindSyncViewTreeNode.GetAllTargetCategories(mSyncViewTree))
            {
                targetCategory.UpdateShowExcludedBranches(showExcludedBranches);
            }

            mFilterEntry.ApplyFilter();
        }

        /// <summary>
        /// True when at least one Normal target has a non-empty current pending list in the given
        /// direction. For example, a single Normal target with 0 outgoing and 2 incoming branches
        /// gives false for Push and true for Pull.
        /// </summary>
        internal bool HasVisiblePendingBranches(ReplicationType replicationType)
        {
            return FindSyncViewTreeNode.GetTargetCategories(mSyncViewTree)
                .Where(target => target.Status.Type == StatusType.Normal)
                .Select(target => GetCategoryForReplicationType(target, replicationType))
                .Any(pendingBranchCategory => pendingBranchCategory.GetCurrentPendingBranches().Count > 0);
        }

        /// <summary>
        /// Only targets and excluded categories react, and only while their status is
        /// NotCalculated. Expanding a row that is calculated, calculating or in error launches
        /// nothing.
        /// </summary>
        void Tree_RowExpanding(object sender, RowEventArgs e)
        {
            IPlasticTreeNode node =
                ((HierarchicalRow<IPlasticTreeNode>)e.Row).Model;

            if (node is SyncReplicationTargetCategory)
            {
                var targetCategory = (SyncReplicationTargetCategory)node;

                if (targetCategory.Status.Type != StatusType.NotCalculated)
                    return;

                UpdateSyncStatus(targetCategory);
                return;
            }

            if (node is ExcludedBranchCategory)
            {
                var excludedBranchCategory = (ExcludedBranchCategory)node;

                if (excludedBranchCategory.Status.Type != StatusType.NotCalculated)
                    return;

                UpdateExcludedBranches(excludedBranchCategory);
            }
        }

        /// <summary>
        /// Marks the event handled only when the menu consumed the key, so other keys still reach
        /// the grid.
        /// </summary>
        void Tree_KeyDown(object sender, Avalonia.Input.KeyEventArgs keyEvent)
        {
            keyEvent.Handled = mDetailsTreeMenu.ProcessKeyEvent(keyEvent);
        }

        void Tree_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mDetailsTree.Tree, mDetailsTreeMenu, (Control)sender, e);
        }

        /// <summary>
        /// The node is set to Calculating and its children reloaded before the calculator starts,
        /// so the row shows progress meanwhile. A single timer polls for all targets, so a new one
        /// starts only when none is running.
        /// </summary>
        void UpdateSyncStatus(SyncReplicationTargetCategory targetCategory)
        {
            targetCategory.UpdateStatus(StatusType.Calculating);
            targetCategory.ReloadChildren();

            mSyncStatusCalculator.Launch(
                targetCategory.SyncReplicationTarget.SyncReplicationSource,
                targetCategory.SyncReplicationTarget);

            if (mSyncStatusTimer == null)
                StartSyncStatusTimer();
        }

        /// <summary>
        /// The parent of an excluded category must be a SyncReplicationTargetCategory; the cast
        /// enforces this. Like UpdateSyncStatus, it shares one timer across all requests.
        /// </summary>
        void UpdateExcludedBranches(ExcludedBranchCategory excludedBranchCategory)
        {
            excludedBranchCategory.UpdateStatus(StatusType.Calculating);
            excludedBranchCategory.ReloadChildren();

            IPlasticTreeNode parent = ((IPlasticTreeNode)excludedBranchCategory).GetParent();
            var targetCategory = (SyncReplicationTargetCategory)parent;

            mExcludedBranchesCalculator.Launch(targetCategory.SyncReplicationTarget);

            if (mExcludedBranchesTimer == null)
                StartExcludedBranchesTimer();
        }

        /// <summary>
        /// Drains every finished result on each tick. It stops only when no operation is running
        /// and no result is waiting, so a result that finishes between the two checks is still
        /// picked up on a later tick. Exceptions go to ExceptionsHandler and do not stop the timer.
        /// </summary>
        void OnSyncStatusTimerTick(object sender, EventArgs e)
        {
            try
            {
                List<SyncStatusToCalculate> calculatedSyncs =
                    mSyncStatusCalculator.GetCalculatedSyncs();

                foreach (SyncStatusToCalculate calculatedSync in calculatedSyncs)
                    PopulateSyncStatus(calculatedSync);

                if (mSyncStatusCalculator.GetRunningCalculateOperations() == 0 &&
                    !mSyncStatusCalculator.HasCalculatedSyncs())
                    StopSyncStatusTimer();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Same polling scheme as OnSyncStatusTimerTick, applied to excluded-branch results.
        /// </summary>
        void OnExcludedBranchesTimerTick(object sender, EventArgs e)
        {
            try
            {
                List<ExcludedBranchesToCalculate> calculatedExcludedBranches =
                    mExcludedBranchesCalculator.GetCalculatedExcludedBranches();

                foreach (ExcludedBranchesToCalculate excludedBranch in calculatedExcludedBranches)
                    PopulateExcludedBranches(excludedBranch);

                if (mExcludedBranchesCalculator.GetRunningCalculateOperations() == 0 &&
                    !mExcludedBranchesCalculator.HasCalculatedExcludedBranches())
                    StopExcludedBranchesTimer();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// A result is dropped when no target category in the current tree matches its destination.
        /// </summary>
        void PopulateSyncStatus(SyncStatusToCalculate syncStatus)
        {
            SyncReplicationTargetCategory targetCategory =
                FindSyncViewTreeNode.GetTargetCategoryFromTarget(mSyncViewTree, syncStatus.Destination);

            if (targetCategory == null)
                return;

            // Clears old contents first, so error, up-to-date and pending outcomes all start from
            // empty categories.
            targetCategory.ClearAllCategories();

            if (syncStatus.Error != null)
            {
                targetCategory.SetErrorStatus(syncStatus.Error);
                targetCategory.ReloadChildren();
                return;
            }

            // The incoming-changed list is passed to both the outgoing and incoming categories
            // together with their own branches.
            ClassifyBranches.ForReplicationSyncStatus(
                syncStatus.ReplicationSyncStatus,
                out List<PendingBranch> outgoingBranches,
                out List<PendingBranch> incomingBranches,
                out List<PendingBranch> incomingChangedBranches);

            // With nothing to push or pull, the target gets UpdatedStatus. The replicate methods
            // only accept Normal, so they skip it.
            if (outgoingBranches.Count == 0 &&
                incomingBranches.Count == 0)
            {
                targetCategory.UpdateStatus(StatusType.UpdatedStatus);
            }
            else
            {
                targetCategory.OutgoingCategory.SetPendingBranches(
                    outgoingBranches, incomingChangedBranches);

                targetCategory.IncomingCategory.SetPendingBranches(
                    incomingBranches, incomingChangedBranches);

                targetCategory.UpdateStatus(StatusType.Normal);
            }

            // The excluded category becomes Normal when the count is 0, since there is nothing to
            // load. Otherwise it becomes NotCalculated so expanding it loads the list; for
            // example, a count of 3 gives NotCalculated with a forced count of 3.
            int excludedBranchesCount =
                mExcludedBranchesCalculator.GetNumExcludedBranches(targetCategory.SyncReplicationTarget);

            targetCategory.ExcludedCategory.UpdateStatus(
                excludedBranchesCount == 0 ? StatusType.Normal : StatusType.NotCalculated);
            targetCategory.ExcludedCategory.UpdateForcedExcludedBranchesCount(excludedBranchesCount);

            // Reapplies the filter to show the new children, then refreshes the buttons because
            // HasVisiblePendingBranches may now give a different answer.
            mFilterEntry.ApplyFilter();

            mPushPullButtons.UpdateButtonsEnablement();
        }

        /// <summary>
        /// A result is dropped when no target category in the current tree matches its destination.
        /// </summary>
        void PopulateExcludedBranches(ExcludedBranchesToCalculate excludedBranches)
        {
            SyncReplicationTargetCategory targetCategory =
                FindSyncViewTreeNode.GetTargetCategoryFromTarget(mSyncViewTree, excludedBranches.Destination);

            if (targetCategory == null)
                return;

            ExcludedBranchCategory excludedBranchCategory = targetCategory.ExcludedCategory;

            // The category was reset to NotCalculated while this calculation ran, for example by
            // PopulateSyncStatus. The result is discarded and a fresh calculation is launched
            // instead.
            if (excludedBranchCategory.Status.Type == StatusType.NotCalculated)
            {
                UpdateExcludedBranches(excludedBranchCategory);
                return;
            }

            excludedBranchCategory.ClearExcludedBranches();

            if (excludedBranches.Error != null)
            {
                excludedBranchCategory.SetErrorStatus(excludedBranches.Error);
                excludedBranchCategory.ReloadChildren();
                return;
            }

            excludedBranchCategory.SetExcludedBranches(excludedBranches.ExcludedBranches);
            excludedBranchCategory.UpdateStatus(StatusType.Normal);

            mFilterEntry.ApplyFilter();
        }

        /// <summary>
        /// Assigning the field is what UpdateSyncStatus checks to avoid starting a second timer.
        /// </summary>
        void StartSyncStatusTimer()
        {
            mSyncStatusTimer = new PlasticDispatcherTimer(SYNC_STATUS_INTERVAL_MS);
            mSyncStatusTimer.Tick += OnSyncStatusTimerTick;
            mSyncStatusTimer.Start();
        }

        void StartExcludedBranchesTimer()
        {
            mExcludedBranchesTimer = new PlasticDispatcherTimer(SYNC_STATUS_INTERVAL_MS);
            mExcludedBranchesTimer.Tick += OnExcludedBranchesTimerTick;
            mExcludedBranchesTimer.Start();
        }

        /// <summary>
        /// The null check allows calling this when no timer runs. Clearing the field lets the next
        /// UpdateSyncStatus start a new timer.
        /// </summary>
        void StopSyncStatusTimer()
        {
            if (mSyncStatusTimer == null)
                return;

            mSyncStatusTimer.Stop();
            mSyncStatusTimer.Tick -= OnSyncStatusTimerTick;
            mSyncStatusTimer = null;
        }

        void StopExcludedBranchesTimer()
        {
            if (mExcludedBranchesTimer == null)
                return;

            mExcludedBranchesTimer.Stop();
            mExcludedBranchesTimer.Tick -= OnExcludedBranchesTimerTick;
            mExcludedBranchesTimer = null;
        }

        /// <summary>
        /// The tree uses multiple selection and virtualization, with the columns, cell rendering,
        /// search, expansion and comparers from SyncViewTreeDefinition. Handlers go through
        /// mEventExceptionsCatcher, and Dispose removes them through the same object.
        /// </summary>
        void BuildComponents(Control syncReplicationView)
        {
            mDetailsTree = new PlasticTree<IPlasticTreeNode>(
                SyncViewTreeDefinition.BuildColumns(),
                SyncViewTreeDefinition.BuildCellRenderFunction(),
                /* searchValueFunc */ SyncViewTreeDefinition.BuildSearchValueFunction(),
                SyncViewTreeDefinition.BuildExpandFunction(),
                null,
                null,
                /* equalityComparer */ EqualityComparer<IPlasticTreeNode>.Default,
                SyncViewTreeDefinition.BuildColumnComparers(),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoContentsError),
                /* isVirtualized */ true,
                "SyncViewTree",
                new Avalonia.Thickness(0, 1, 0, 0));

            mEventExceptionsCatcher.SetRowExpandingEvent(
                mDetailsTree.Source,
                Tree_RowExpanding);

            mEventExceptionsCatcher.SetKeyDownEvent(mDetailsTree.Tree, Tree_KeyDown);

            mEventExceptionsCatcher.AddHandler(
                mDetailsTree.Tree, Avalonia.Controls.Control.ContextRequestedEvent, Tree_ContextRequested);

            mFilterEntry = new FilterEntry(mDetailsTree, syncReplicationView);
        }

        /// <summary>
        /// Push maps to the outgoing category; any other type maps to the incoming one.
        /// </summary>
        static PendingBranchCategory GetCategoryForReplicationType(
            SyncReplicationTargetCategory category,
            ReplicationType replicationType)
        {
            return (replicationType == ReplicationType.Push) ?
                category.OutgoingCategory : category.IncomingCategory;
        }

        /// <summary>
        /// Tests for Pull where GetCategoryForReplicationType tests for Push; both choose the same
        /// category for Push and Pull. Selected targets that are not Normal are skipped.
        /// </summary>
        static void ReplicateAll(
            IWorkspaceWindow window,
            PlasticTree<IPlasticTreeNode> detailsTree,
            ReplicationType replicationType)
        {
            var replicationDatas = new List<BranchReplicationData>();

            foreach (SyncReplicationTargetCategory target in detailsTree.GetSelectedNodes())
            {
                if (target.Status.Type != StatusType.Normal)
                    continue;

                PendingBranchCategory category = replicationType == ReplicationType.Pull ?
                    target.IncomingCategory : target.OutgoingCategory;

                replicationDatas.AddRange(BuildBranchReplicationDatas(
                    target.SyncReplicationTarget,
                    category.GetAllPendingBranches(),
                    replicationType));
            }

            LaunchReplication(window, replicationDatas);
        }

        /// <summary>
        /// Only branches selected under the category matching the direction are used: Incoming for
        /// Pull, Outgoing otherwise.
        /// </summary>
        static void ReplicateBranch(
            IWorkspaceWindow window,
            PlasticTree<IPlasticTreeNode> detailsTree,
            ReplicationType replicationType)
        {
            var replicationDatas = new List<BranchReplicationData>();

            Dictionary<SyncReplicationTargetCategory, List<PendingBranchInfo>> targetsAndPendingBranches =
                SyncViewDetailsTreeSelection.GetSelectedPendingBranchesPerTarget(detailsTree,
                    (replicationType == ReplicationType.Pull) ?
                        SelectedCategoryType.Incoming :
                        SelectedCategoryType.Outgoing);

            foreach (SyncReplicationTargetCategory targetCategory in targetsAndPendingBranches.Keys)
            {
                replicationDatas.AddRange(BuildBranchReplicationDatas(
                    targetCategory.SyncReplicationTarget,
                    targetsAndPendingBranches[targetCategory],
                    replicationType));
            }

            LaunchReplication(window, replicationDatas);
        }

        static void ReplicateVisibleBranches(
            IWorkspaceWindow window, SyncViewTree syncViewTree, ReplicationType replicationType)
        {
            var replicationDatas = new List<BranchReplicationData>();

            foreach (SyncReplicationTargetCategory target in
                     FindSyncViewTreeNode.GetTargetCategories(syncViewTree))
            {
                if (target.Status.Type != StatusType.Normal)
                    continue;

                PendingBranchCategory category = replicationType == ReplicationType.Push ?
                    target.OutgoingCategory : target.IncomingCategory;

                replicationDatas.AddRange(BuildBranchReplicationDatas(
                    target.SyncReplicationTarget,
                    category.GetCurrentPendingBranches(),
                    replicationType));
            }

            LaunchReplication(window, replicationDatas);
        }

        /// <summary>
        /// An empty list returns without creating a runner, so every push, pull or sync action does
        /// nothing when no branch qualifies.
        /// </summary>
        static void LaunchReplication(
            IWorkspaceWindow window, List<BranchReplicationData> replicationDatas)
        {
            if (replicationDatas.Count == 0)
                return;

            var replicationRunner = new ReplicationRunner(window, true);
            replicationRunner.Replicate(replicationDatas);
        }

        /// <summary>
        /// Sources are taken from the model's top-level nodes, not from the rows currently shown.
        /// </summary>
        static void ExpandReplicationSources(
            PlasticTree<IPlasticTreeNode> detailsTree, SyncViewTree syncViewTree)
        {
            foreach (SyncReplicationSourceCategory source in syncViewTree.GetNodes())
            {
                TreeOperations.Expand(detailsTree.Tree, source, null);
            }
        }

        static void CollapseReplicationSources(
            PlasticTree<IPlasticTreeNode> detailsTree, SyncViewTree syncViewTree)
        {
            foreach (SyncReplicationSourceCategory source in syncViewTree.GetNodes())
            {
                TreeOperations.Collapse(detailsTree.Tree, source, null);
            }
        }

        static void RefreshContentsInAllReplicationTargets(
            PlasticTree<IPlasticTreeNode> detailsTree, SyncViewTree syncViewTree)
        {
            foreach (SyncReplicationSourceCategory source in syncViewTree.GetNodes())
            {
                foreach (SyncReplicationTargetCategory target in source.GetNodes())
                {
                    RefreshReplicationTarget(detailsTree, target);
                }
            }
        }

        /// <summary>
        /// Collapsing first and expanding last, around the reset to NotCalculated, lets the expand
        /// step pass the NotCalculated check in Tree_RowExpanding, which launches a new status
        /// calculation.
        /// </summary>
        static void RefreshReplicationTarget(
            PlasticTree<IPlasticTreeNode> detailsTree,
            SyncReplicationTargetCategory targetCategory)
        {
            TreeOperations.Collapse(detailsTree.Tree, targetCategory, null);
            targetCategory.ClearAllCategories();
            targetCategory.UpdateStatus(StatusType.NotCalculated);
            targetCategory.ReloadChildren();
            TreeOperations.Expand(detailsTree.Tree, targetCategory, null);
        }

        /// <summary>
        /// Source and destination swap with the direction. Push copies from the sync source's
        /// repository to the target's; Pull goes the other way. For a Pull from target repository R
        /// to source S, SourceRepSpec is R and DestinationRepSpec is S. Each entry identifies its
        /// branch by GUID.
        /// </summary>
        static List<BranchReplicationData> BuildBranchReplicationDatas(
            SyncReplicationTarget target,
            List<PendingBranchInfo> pendingBranches,
            ReplicationType type)
        {
            var result = new List<BranchReplicationData>(pendingBranches.Count);

            foreach (PendingBranchInfo pendingBranch in pendingBranches)
            {
                result.Add(new BranchReplicationData()
                {
                    Type = type,
                    SourceRepSpec = (type == ReplicationType.Push) ?
                        target.SyncReplicationSource.Repository : target.Repository,
                    DestinationRepSpec = (type == ReplicationType.Push) ?
                        target.Repository : target.SyncReplicationSource.Repository,
                    GUID = pendingBranch.PendingBranch.Branch.GUID
                });
            }

            return result;
        }

        IWorkspaceWindow mWindow;
        SyncViewTree mSyncViewTree;
        SyncViewDetailsMenu mDetailsTreeMenu;
        PlasticTree<IPlasticTreeNode> mDetailsTree;

        IPushPullButtons mPushPullButtons;

        /// <summary>
        /// One calculator of each kind serves all targets. The excluded-branch calculator also
        /// holds the exclusions that ExcludeBranch and IncludeBranch change, and the counts that
        /// PopulateSyncStatus reads.
        /// </summary>
        readonly SyncStatusCalculator mSyncStatusCalculator = new SyncStatusCalculator();
        readonly ExcludedBranchesCalculator mExcludedBranchesCalculator = new ExcludedBranchesCalculator();
        /// <summary>
        /// Wraps the tree event handlers; Dispose must remove them through this same instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Null while idle; a non-null value means a polling timer is running.
        /// </summary>
        PlasticDispatcherTimer mSyncStatusTimer = null;
        PlasticDispatcherTimer mExcludedBranchesTimer = null;

        FilterEntry mFilterEntry;

        /// <summary>
        /// Polling interval for both timers, in milliseconds.
        /// </summary>
        const int SYNC_STATUS_INTERVAL_MS = 100;
    }
}
