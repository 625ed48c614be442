// Stand-in for the GUI library's branch explorer menu contracts: what the branch and changeset
// menus offer only in the branch explorer (go to base or parent, filter to the selection, relayout).
namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public interface IBranchExplorerBranchMenuOperations
    {
        void NavigateToBase();
        void FilterSelectedBranches();
        void FilterSelectedAndRelatedBranches();
        void FilterSelectedBranchesPendingMerges();
        void MoveBranchUp();
        void MoveBranchDown();
        void MoveBranchTop();
        void MoveBranchBottom();
        void ClearBranchRelayout();
        void ResetRelayoutData();
    }

    public interface IBranchExplorerChangesetMenuOperations
    {
        void NavigateToParent();
    }
}
