// Stand-in for the GUI library's view switcher: what operations ask of the sidebar that holds
// the workspace views.
namespace PlasticGui
{
    public interface IViewSwitcher
    {
        void ShowView(ViewType viewType);
        void ShowPendingChanges();
        void ShowShelvesView();
        void ShowBranchExplorerView();
        void ShowSyncView(string syncViewToSelect);
        void CloseMergeView();
        void DisableMergeView();
        bool IsIncomingChangesView();
    }
}
