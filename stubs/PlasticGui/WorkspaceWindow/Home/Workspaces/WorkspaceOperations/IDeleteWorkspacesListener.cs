// Stands in for the GUI library's listener told which workspaces the home view deleted.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces.WorkspaceOperations
{
    public interface IDeleteWorkspacesListener
    {
        void OnDeleteWorkspaces(IList<WorkspaceInfo> wkInfos);
    }
}
