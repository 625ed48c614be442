// Stands in for the GUI library's summary of the pending changes selected in the tree.
using System.Collections.Generic;

using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class SelectedChangesGroupInfo
    {
        public List<ChangeInfo> SelectedChanges { get; set; } = new List<ChangeInfo>();
        // the changelists that hold some of the selected changes
        public List<ChangeListInfo> ChangelistsWithSelectedChanges { get; set; } =
            new List<ChangeListInfo>();
        public bool IsApplicableDiffWorkspaceContent { get; set; }
    }
}
