// Stands in for the GUI library's contract of a window that opens workspaces and its home views.
using Codice.CM.Common;

namespace PlasticGui
{
    public interface IOpenWorkspace
    {
        void OpenWorkspace(WorkspaceInfo wkInfo);
        void OpenWorkspace(WorkspaceInfo wkInfo, ViewType viewToShow);
        void OpenWorkspaceAndUpdate(WorkspaceInfo wkInfo);
        void LaunchWorkspaceWindow(string wkPath, bool shouldCloseOtherWorkspaceWindows);
        void ShowWorkspacesView();
        void ShowRepositoriesView();
    }
}
