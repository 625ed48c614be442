// Stands in for the GUI library's list of changelists the selected changes can be moved into.
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public static class GetTargetChangelists
    {
        // When every selected change is in one changelist, that one is no target.
        public static List<string> ForInvolvedChangelists(
            WorkspaceInfo wkInfo, List<ChangeListInfo> involvedChangelists)
        {
            List<string> result = new List<string>();

            foreach (ChangelistData changelist in Workspaces.GetMetadata(wkInfo).Changelists)
            {
                if (involvedChangelists.Count == 1 &&
                    involvedChangelists[0].Name == changelist.Name)
                    continue;

                result.Add(changelist.Name);
            }

            return result;
        }
    }
}
