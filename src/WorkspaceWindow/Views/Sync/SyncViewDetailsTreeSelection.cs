/*
 * Reads the current selection of the sync details tree and turns it into what the sync commands
 * need. It produces a summary of which kinds of node are selected, the single selected replication
 * source or target, selected branches grouped by their replication target, and a row to select
 * after an include or exclude. Every method takes the same PlasticTree and reads its selected
 * nodes or row layout. Only SelectNodeAfterIncludeOrExclude changes the selection. It takes the
 * node that GetNodeToSelectAfterIncludeOrExclude returned and falls back to the first target
 * category.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Sync;
using PlasticGui.WorkspaceWindow.Sync.Details;

namespace PlasticAvalonia.WorkspaceWindow.Views.Sync
{
    internal static class SyncViewDetailsTreeSelection
    {
        /// <summary>
        /// Counts every selected node and sets one flag per node kind. The type checks run in order
        /// and each match ends with continue, so each node sets at most one flag. Nodes of any
        /// other kind are still counted in SelectedCount but set no flag.
        /// IsAllSelectedReplicationTargetsLoaded is only ever cleared here, so its starting value
        /// comes from the info object's constructor.
        /// </summary>
        internal static SelectedSyncViewDetailsGroupInfo GetSelectedSyncViewDetailsGroupInfo(
            PlasticTree<IPlasticTreeNode> detailsTree)
        {
            SelectedSyncViewDetailsGroupInfo result = new SelectedSyncViewDetailsGroupInfo();

            // With no selected rows the default info is returned, with SelectedCount at zero.
            if (!detailsTree.HasSelectedRows())
                return result;

            foreach (IPlasticTreeNode node in detailsTree.GetSelectedNodes())
            {
                result.SelectedCount++;

                if (node is SyncReplicationSourceCategory)
                {
                    result.IsAnyReplicationSourceSelected = true;
                    continue;
                }

                if (node is SyncReplicationTargetCategory)
                {
                    result.IsAnyReplicationTargetSelected = true;

                    // Any selected target whose status is not Success clears the flag. With three
                    // targets selected and one still Loading, the result is false.
                    if (((SyncReplicationTargetCategory)node).Status.Type != StatusType.Success)
                        result.IsAllSelectedReplicationTargetsLoaded = false;

                    continue;
                }

                if (node is Status)
                {
                    result.IsAnyStatusSelected = true;
                    continue;
                }

                if (node is PendingBranchCategory)
                {
                    PendingBranchCategory branchCategory = (PendingBranchCategory)node;

                    // Every category type other than Outgoing is treated as incoming.
                    if (branchCategory.CategoryType == PendingBranchCategory.Type.Outgoing)
                        result.IsAnyOutgoingCategorySelected = true;
                    else
                        result.IsAnyIncomingCategorySelected = true;

                    continue;
                }

                if (node is PendingBranchInfo)
                {
                    // A branch row has no direction of its own, so it takes it from its parent
                    // category. This cast requires the parent to be a PendingBranchCategory.
                    PendingBranchCategory branchCategory =
                        (PendingBranchCategory)((PendingBranchInfo)node).GetParent();

                    if (branchCategory.CategoryType == PendingBranchCategory.Type.Outgoing)
                        result.IsAnyOutgoingBranchSelected = true;
                    else
                        result.IsAnyIncomingBranchSelected = true;

                    continue;
                }

                if (node is ExcludedBranchCategory)
                {
                    result.IsAnyExcludedBranchCategorySelected = true;
                    continue;
                }

                if (node is ExcludedBranch)
                {
                    result.IsAnyExcludedBranchSelected = true;
                    continue;
                }
            }

            return result;
        }

        /// <summary>
        /// Only the first selected node is checked. The result is null when nothing is selected or
        /// when that node is not a source category, even if a later selected node is one.
        /// </summary>
        internal static SyncReplicationSource GetSelectedSyncReplicationSource(
            PlasticTree<IPlasticTreeNode> detailsTree)
        {
            List<IPlasticTreeNode> selectedNodes = detailsTree.GetSelectedNodes();

            if (selectedNodes.Count == 0)
                return null;

            if (!(selectedNodes[0] is SyncReplicationSourceCategory))
                return null;

            return ((SyncReplicationSourceCategory)selectedNodes[0]).SyncReplicationSource;
        }

        /// <summary>
        /// Same rule as the source lookup: only the first selected node counts, and null is
        /// returned unless it is a target category.
        /// </summary>
        internal static SyncReplicationTarget GetSelectedSyncReplicationTarget(
            PlasticTree<IPlasticTreeNode> detailsTree)
        {
            List<IPlasticTreeNode> selectedNodes = detailsTree.GetSelectedNodes();

            if (selectedNodes.Count == 0)
                return null;

            if (!(selectedNodes[0] is SyncReplicationTargetCategory))
                return null;

            return ((SyncReplicationTargetCategory)selectedNodes[0]).SyncReplicationTarget;
        }

        internal static IPlasticTreeNode GetNodeToSelectAfterIncludeOrExclude(
            PlasticTree<IPlasticTreeNode> detailsTree)
        {
            List<IPlasticTreeNode> selectedNodes = detailsTree.GetSelectedNodes();

            if (selectedNodes.Count == 0)
                return null;

            // Takes the row of the first selected node and steps one row up, clamped at zero. A
            // selection at row 5 gives row 4, and a selection at row 0 stays at row 0.
            int selectedNodeRow = TreeOperations.FindRowIndex(
                detailsTree.Tree,
                selectedNodes[0],
                null);

            int rowToSelect = Math.Max(0, selectedNodeRow - 1);
            return DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                detailsTree.Tree,
                rowToSelect);
        }

        internal static void SelectNodeAfterIncludeOrExclude(
            PlasticTree<IPlasticTreeNode> detailsTree,
            IPlasticTreeNode nodeToSelect,
            IPlasticTreeNode firstTargetCategory)
        {
            // The fallback runs when nodeToSelect is null or when SelectRow reports it could not
            // select that row.
            if (nodeToSelect != null && DataGridOperations.SelectRow(
                detailsTree.Tree,
                TreeOperations.FindRowIndex(detailsTree.Tree, nodeToSelect, null)))
            {
                return;
            }

            DataGridOperations.SelectRow(
                detailsTree.Tree,
                TreeOperations.FindRowIndex(detailsTree.Tree, firstTargetCategory, null));
        }

        /// <summary>
        /// Groups selected pending branches by their replication target, which sits two levels up
        /// (branch, then category, then target). Outgoing keeps only outgoing branches and Incoming
        /// keeps only incoming ones. Any other SelectedCategoryType value keeps both. The foreach
        /// casts every selected node to PendingBranchInfo, so any other selected node kind throws
        /// InvalidCastException.
        /// </summary>
        internal static Dictionary<SyncReplicationTargetCategory, List<PendingBranchInfo>>
            GetSelectedPendingBranchesPerTarget(
                PlasticTree<IPlasticTreeNode> detailsTree,
                SelectedCategoryType selectedCategoryType)
        {
            Dictionary<SyncReplicationTargetCategory, List<PendingBranchInfo>> pendingBranchesPerTarget =
                new Dictionary<SyncReplicationTargetCategory, List<PendingBranchInfo>>();

            if (!detailsTree.HasSelectedRows())
                return pendingBranchesPerTarget;

            foreach (PendingBranchInfo pendingBranchInfo in detailsTree.GetSelectedNodes())
            {
                PendingBranchCategory pendingBranchCategory = (PendingBranchCategory)
                    pendingBranchInfo.GetParent();

                if (selectedCategoryType == SelectedCategoryType.Outgoing &&
                    pendingBranchCategory.CategoryType != PendingBranchCategory.Type.Outgoing)
                {
                    continue;
                }

                if (selectedCategoryType == SelectedCategoryType.Incoming &&
                    pendingBranchCategory.CategoryType != PendingBranchCategory.Type.Incoming)
                {
                    continue;
                }

                SyncReplicationTargetCategory targetCategory = (SyncReplicationTargetCategory)
                    pendingBranchCategory.GetParent();

                List<PendingBranchInfo> pendingBranchInfos;

                // A target's list is created the first time one of its branches is met. Entries
                // keep the order in which the selection returns them.
                if (!pendingBranchesPerTarget.TryGetValue(targetCategory, out pendingBranchInfos))
                {
                    pendingBranchInfos = new List<PendingBranchInfo>();
                    pendingBranchesPerTarget[targetCategory] = pendingBranchInfos;
                }

                pendingBranchInfos.Add(pendingBranchInfo);
            }

            return pendingBranchesPerTarget;
        }

        /// <summary>
        /// Same grouping for excluded branches, whose target is the grandparent (branch, then
        /// excluded category, then target). Every selected node must be an ExcludedBranch, or the
        /// cast in the foreach throws.
        /// </summary>
        internal static Dictionary<SyncReplicationTargetCategory, List<ExcludedBranch>>
            GetSelectedExcludedBranchesPerTarget(
                PlasticTree<IPlasticTreeNode> detailsTree)
        {
            Dictionary<SyncReplicationTargetCategory, List<ExcludedBranch>> result =
                new Dictionary<SyncReplicationTargetCategory, List<ExcludedBranch>>();

            if (!detailsTree.HasSelectedRows())
                return result;

            foreach (ExcludedBranch excludedBranch in detailsTree.GetSelectedNodes())
            {
                SyncReplicationTargetCategory targetCategory = (SyncReplicationTargetCategory)
                    excludedBranch.GetParent().GetParent();

                List<ExcludedBranch> excludedBranches;

                if (!result.TryGetValue(targetCategory, out excludedBranches))
                {
                    excludedBranches = new List<ExcludedBranch>();
                    result[targetCategory] = excludedBranches;
                }

                excludedBranches.Add(excludedBranch);
            }

            return result;
        }
    }
}
