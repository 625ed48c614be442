// Stands in for the GUI library's pending changes notice: shown while the workspace has changes,
// hidden when it has none.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CheckPendingChanges
{
    public static class CheckPendingChanges
    {
        public static void UpdateNotification(
            WorkspaceInfo wkInfo,
            IUpdatePendingChanges updatePendingChanges,
            PendingChangesStatus pendingChangesStatus)
        {
            if (updatePendingChanges == null)
                return;

            if (pendingChangesStatus.WorkspaceStatusResult.Changes.Count > 0)
            {
                updatePendingChanges.Show(wkInfo, pendingChangesStatus);
                return;
            }

            updatePendingChanges.Hide(wkInfo);
        }
    }
}
