// Stand-in for the GUI library's selection summary of the sync view tree and the operations its
// context menu runs.
namespace PlasticGui.WorkspaceWindow.Sync
{
    public enum SelectedCategoryType
    {
        Outgoing,
        Incoming,
        Both
    }

    public class SelectedSyncViewDetailsGroupInfo
    {
        public int SelectedCount { get; set; }
        public bool IsAnyReplicationSourceSelected { get; set; }
        public bool IsAnyReplicationTargetSelected { get; set; }
        public bool IsAllSelectedReplicationTargetsLoaded { get; set; } = true;
        public bool IsAnyStatusSelected { get; set; }
        public bool IsAnyOutgoingCategorySelected { get; set; }
        public bool IsAnyIncomingCategorySelected { get; set; }
        public bool IsAnyOutgoingBranchSelected { get; set; }
        public bool IsAnyIncomingBranchSelected { get; set; }
        public bool IsAnyExcludedBranchCategorySelected { get; set; }
        public bool IsAnyExcludedBranchSelected { get; set; }

        public bool IsReplicationTargetSelection()
        {
            return IsAnyReplicationTargetSelected && !HasOtherThan(IsAnyReplicationTargetSelected);
        }

        public bool IsOutgoingBranchSelection()
        {
            return IsAnyOutgoingBranchSelected && !IsAnyIncomingBranchSelected && !HasOtherThanBranches();
        }

        public bool IsIncomingBranchSelection()
        {
            return IsAnyIncomingBranchSelected && !IsAnyOutgoingBranchSelected && !HasOtherThanBranches();
        }

        public bool IsPendingBranchSelection()
        {
            return IsAnyOutgoingBranchSelected && IsAnyIncomingBranchSelected && !HasOtherThanBranches();
        }

        public bool IsExcludedBranchSelection()
        {
            return IsAnyExcludedBranchSelected && !HasOtherThan(IsAnyExcludedBranchSelected);
        }

        bool HasOtherThanBranches()
        {
            return IsAnyReplicationSourceSelected || IsAnyReplicationTargetSelected || IsAnyStatusSelected ||
                IsAnyOutgoingCategorySelected || IsAnyIncomingCategorySelected ||
                IsAnyExcludedBranchCategorySelected || IsAnyExcludedBranchSelected;
        }

        // True when a kind other than the given (selected) one is selected too.
        bool HasOtherThan(bool kind)
        {
            int kinds = Count(IsAnyReplicationSourceSelected) + Count(IsAnyReplicationTargetSelected) +
                Count(IsAnyStatusSelected) + Count(IsAnyOutgoingCategorySelected) +
                Count(IsAnyIncomingCategorySelected) + Count(IsAnyOutgoingBranchSelected) +
                Count(IsAnyIncomingBranchSelected) + Count(IsAnyExcludedBranchCategorySelected) +
                Count(IsAnyExcludedBranchSelected);

            return kinds > Count(kind);
        }

        static int Count(bool value)
        {
            return value ? 1 : 0;
        }
    }

    public interface ISyncViewDetailsMenuOperations
    {
        SelectedSyncViewDetailsGroupInfo GetSelectedSyncViewDetailsGroupInfo();
        void RefreshSelectedReplicationTarget();
        void SyncAll();
        void PushAll();
        void PullAll();
        void PushBranch();
        void PullBranch();
        void ExcludeBranch();
        void IncludeBranch();
    }
}
