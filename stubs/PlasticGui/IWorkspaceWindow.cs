// Stand-in for the GUI library's workspace window interface: what views ask of the window
// that holds them.
using System;

using Codice.CM.Common.Replication;

using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Replication;

namespace PlasticGui
{
    public interface IWorkspaceWindow
    {
        void UpdateTitle();
        void RefreshView(ViewType viewType);

        // A window that keeps no views of its own (a progress window) has nothing to register.
        void RegisterView(
            ViewType viewType,
            System.IDisposable disposable,
            IRefreshableView refreshableView,
            IWorkingObjectRefreshableView workingObjectRefreshableView = null)
        {
        }

        void UnregisterView(
            ViewType viewType,
            System.IDisposable disposable,
            IRefreshableView refreshableView,
            IWorkingObjectRefreshableView workingObjectRefreshableView = null)
        {
        }

        void ShowReplicationProgress(IReplicationOperation replicationOperation);
        void RefreshReplicationProgress(
            BranchReplicationData replicationData,
            ReplicationStatus replicationStatus,
            int current,
            int total);
        void EndReplicationProgress(ReplicationStatus replicationStatus);

        void ShowProgress(IProgressOperation progressOperation);
        void RefreshProgress(ProgressData progressData);
        void EndProgress();
    }
}
