// Stand-in for the GUI library's pending changes notice contract: told to show (with the status
// found) or hide for a workspace.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CheckPendingChanges
{
    public interface IUpdatePendingChanges
    {
        void Show(WorkspaceInfo wkInfo, PendingChangesStatus pendingChangesStatus);
        void Hide(WorkspaceInfo wkInfo);
    }
}
