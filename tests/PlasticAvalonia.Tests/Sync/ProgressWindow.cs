/*
 * Records what operations report to the workspace window, so tests can poll it and then assert on
 * it. Replication calls keep the operation, append every refreshed status, and set the end status
 * with a finished flag. Generic progress calls create, refresh and then drop a ProgressPanel.
 * Title, view refresh and view registration calls have no effect. RefreshProgress depends on
 * ShowProgress having run first, because the panel is null before that call and again after
 * EndProgress.
 */
using System.Collections.Generic;

using Codice.CM.Common.Replication;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Replication;

using PlasticAvalonia.WorkspaceWindow;

namespace PlasticAvalonia.Tests.Sync
{
    /// <summary>
    /// The part of the workspace window that operations report their progress to: it holds the
    /// program's generic progress panel and keeps the replication statuses it is given.
    /// </summary>
    internal class ProgressWindow : IWorkspaceWindow
    {
        internal ProgressPanel ProgressPanel { get; private set; }
        internal IReplicationOperation ReplicationOperation { get; private set; }
        /// <summary>
        /// Nothing ever clears this list, so it holds the statuses of every replication this window
        /// has been shown.
        /// </summary>
        internal List<ReplicationStatus> ReplicationStatuses { get; } = new List<ReplicationStatus>();
        internal bool IsReplicationFinished { get; private set; }
        internal ReplicationStatus EndStatus { get; private set; }

        void IWorkspaceWindow.UpdateTitle()
        {
        }

        void IWorkspaceWindow.RefreshView(ViewType viewType)
        {
        }

        void IWorkspaceWindow.ShowReplicationProgress(IReplicationOperation replicationOperation)
        {
            ReplicationOperation = replicationOperation;
            // Clearing the flag lets a test wait for a later run, such as the one that follows a
            // skip. The flag stays true from the earlier run until this method is called again.
            IsReplicationFinished = false;
        }

        void IWorkspaceWindow.RefreshReplicationProgress(
            BranchReplicationData replicationData, ReplicationStatus replicationStatus, int current, int total)
        {
            ReplicationStatuses.Add(replicationStatus);
        }

        void IWorkspaceWindow.EndReplicationProgress(ReplicationStatus replicationStatus)
        {
            // The tests treat a null status as a replication that ended without error, and a
            // status carrying ErrorException as a failure.
            EndStatus = replicationStatus;
            IsReplicationFinished = true;
        }

        void IWorkspaceWindow.ShowProgress(IProgressOperation progressOperation)
        {
            ProgressPanel = new ProgressPanel(progressOperation);
        }

        void IWorkspaceWindow.RefreshProgress(ProgressData progressData)
        {
            // Callers must have called ShowProgress beforehand; otherwise ProgressPanel is null at
            // this point.
            ProgressPanel.Refresh(progressData);
        }

        void IWorkspaceWindow.EndProgress()
        {
            ProgressPanel = null;
        }

        void IWorkspaceWindow.RegisterView(ViewType viewType, System.IDisposable disposable,
            IRefreshableView refreshableView, IWorkingObjectRefreshableView workingObjectRefreshableView)
        {
        }
    }
}
