// Stand-in for the GUI library's lookup of a known workspace on a repository.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public static class GetWorkspaceMatching
    {
        public static WorkspaceInfo RepSpec(IList<WorkspaceInfo> workspaces, RepositorySpec repSpec)
        {
            foreach (WorkspaceInfo wkInfo in workspaces)
            {
                // a registered workspace whose folder is gone matches nothing
                if (!StandInServer.WorkspaceMetadata.Exists(wkInfo.ClientPath))
                    continue;

                if (repSpec.Equals(StandInServer.Workspaces.GetRepositorySpec(wkInfo)))
                    return wkInfo;
            }

            return null;
        }
    }
}
