// Stand-in for the GUI library's interface of the workspace window's view switcher.
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui
{
    public interface IViewSwitcher
    {
        void ShowView(ViewType viewType);
        void ShowPendingChanges();
        void ShowBranchExplorerView();
        void ShowShelvesView();
        void ShowSyncView(string syncViewToSelect);
        bool IsIncomingChangesView();
        IMergeView GetMergeView();
        void CloseMergeView();
        void DisableMergeView();
    }
}
