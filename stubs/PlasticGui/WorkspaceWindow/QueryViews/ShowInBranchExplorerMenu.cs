// Stand-in for the GUI library's "show in branch explorer" menu entry of the query views: its
// contract and when it is offered (one object of the workspace's own repository).
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public interface IShowInBranchExplorerMenuOperations
    {
        bool CanShowInBranchExplorer();
        void ShowInBranchExplorer();
    }

    public static class ShowInBranchExplorerMenuUpdater
    {
        public static bool CanShowInBranchExplorer(
            int selectedCount, RepositorySpec selectedRepSpec, RepositorySpec viewRepSpec)
        {
            return selectedCount == 1 && selectedRepSpec != null && selectedRepSpec.Equals(viewRepSpec);
        }
    }
}
