using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.WorkspaceWindow.Views.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// What the links of the checkin and shelve notifications open: the differences of the
    /// changeset (or shelve) just created, in a diff window.
    /// </summary>
    internal static class NotificationOperations
    {
        internal static void ShowDiffs(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            long changesetId)
        {
            DiffWindow.LaunchChangesetDiffs(
                wkInfo,
                repSpec,
                registerDiffWindows,
                refreshView,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                changesetId);
        }
    }
}
