// Stand-in for the GUI library's branch menu contracts: what a view offering the branch menu
// does, the menu's entries and which of them the selection allows.
using System;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public interface IBranchMenuOperations
    {
        BranchInfo GetSelectedBranch();
        int GetSelectedBranchesCount();
        BranchSelectionHiddenState GetSelectedBranchesHiddenState();
        void CreateBranch();
        void CreateTopLevelBranch();
        void SwitchToBranch();
        void MergeBranch();
        void CherrypickBranch();
        void MergeToBranch();
        void DiffBranch();
        void DiffWithAnotherBranch();
        void ViewChangesets();
        void RenameBranch();
        void HideUnhideBranch();
        void DeleteBranch();
        void CreateCodeReview();
        void CreateMergeRequest();
        void PullBranch();
        void PullRemoteBranch();
        void PushBranch();
        void SyncWithGit();
        void ViewPermissions();
    }

    public interface IBranchesViewMenuOperations
    {
        bool IsDisplayedAsTree();
        void ExpandAll();
        void CollapseAll();
    }

    [Flags]
    public enum BranchMenuOperations
    {
        None = 0,
        Create = 1 << 0,
        CreateTopLevel = 1 << 1,
        Switch = 1 << 2,
        Merge = 1 << 3,
        AdvancedMerge = 1 << 4,
        MergeTo = 1 << 5,
        Diff = 1 << 6,
        DiffWithAnotherBranch = 1 << 7,
        GetChangesets = 1 << 8,
        Rename = 1 << 9,
        HideUnhideBranch = 1 << 10,
        DeleteBranch = 1 << 11,
        FeedbackCodeReview = 1 << 12,
        CreateMergeRequest = 1 << 13,
        Replication = 1 << 14,
        ViewPermissions = 1 << 15,
        FilterBranch = 1 << 16,
        GoToBranchBase = 1 << 17
    }

    public static class BranchMenuUpdater
    {
        // One branch allows everything; several allow hiding (when they share that state) and
        // deleting. A temporary workspace doesn't switch or merge; a read-only one changes nothing.
        public static BranchMenuOperations GetAvailableMenuOperations(
            int selectedCount,
            bool bIsReadOnly,
            bool bIsTemporaryWorkspace,
            bool bIsTopLevelBranch,
            BranchSelectionHiddenState hiddenState)
        {
            BranchMenuOperations result = BranchMenuOperations.None;

            if (selectedCount == 1)
            {
                result = BranchMenuOperations.Create | BranchMenuOperations.Switch |
                    BranchMenuOperations.Merge | BranchMenuOperations.AdvancedMerge |
                    BranchMenuOperations.MergeTo | BranchMenuOperations.Diff |
                    BranchMenuOperations.DiffWithAnotherBranch | BranchMenuOperations.GetChangesets |
                    BranchMenuOperations.Rename | BranchMenuOperations.FeedbackCodeReview |
                    BranchMenuOperations.CreateMergeRequest | BranchMenuOperations.Replication |
                    BranchMenuOperations.ViewPermissions | BranchMenuOperations.FilterBranch;

                result |= bIsTopLevelBranch ?
                    BranchMenuOperations.CreateTopLevel : BranchMenuOperations.GoToBranchBase;
            }

            if (selectedCount >= 1)
            {
                result |= BranchMenuOperations.DeleteBranch | BranchMenuOperations.FilterBranch;

                if (hiddenState != BranchSelectionHiddenState.Mixed)
                    result |= BranchMenuOperations.HideUnhideBranch;
            }

            if (bIsTemporaryWorkspace)
                result &= ~(BranchMenuOperations.Switch | BranchMenuOperations.Merge |
                    BranchMenuOperations.AdvancedMerge);

            if (bIsReadOnly)
                result &= BranchMenuOperations.Switch | BranchMenuOperations.Diff |
                    BranchMenuOperations.DiffWithAnotherBranch | BranchMenuOperations.GetChangesets |
                    BranchMenuOperations.FilterBranch | BranchMenuOperations.GoToBranchBase;

            return result;
        }
    }
}
