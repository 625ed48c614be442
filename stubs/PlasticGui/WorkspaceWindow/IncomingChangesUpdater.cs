// Stand-in for the GUI library's incoming changes checker: on each update and on a timer it
// compares the workspace's changeset with the head of its branch on the stand-in server and tells
// the notice to show (update when the workspace is clean, view the changes when it is not) or hide.
using System;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.CheckIncomingChanges;
using StandInServer;

using Action = PlasticGui.WorkspaceWindow.CheckIncomingChanges.Action;

namespace PlasticGui.WorkspaceWindow
{
    public class IncomingChangesUpdater : IIncomingChangesUpdater
    {
        public IncomingChangesUpdater(
            WorkspaceInfo wkInfo,
            IUpdateIncomingChanges updateIncomingChanges)
        {
            mWkInfo = wkInfo;
            mUpdateIncomingChanges = updateIncomingChanges;
        }

        public void Start()
        {
            if (mTimer == null)
                mTimer = ThreadWaiter.GetTimer(CHECK_INTERVAL_MS, () => Update(DateTime.Now));

            mTimer.Start();
            Update(DateTime.Now);
        }

        public void Stop()
        {
            if (mTimer != null)
                mTimer.Stop();
        }

        public void Update(DateTime lastUpdateTime)
        {
            WorkspaceMetadata metadata = null;
            BranchInfo branch = null;
            bool bHasPendingChanges = false;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    metadata = Workspaces.GetMetadata(mWkInfo);
                    branch = Repository.GetBranch(
                        Store.Load(Workspaces.GetRepositorySpec(mWkInfo)), metadata.BranchName);
                    bHasPendingChanges = Workspaces.GetStatus(mWkInfo).Count > 0;
                },
                () =>
                {
                    if (waiter.Exception != null)
                        return;

                    if (branch == null || branch.Changeset <= metadata.ChangesetId)
                    {
                        mUpdateIncomingChanges.Hide(mWkInfo);
                        return;
                    }

                    mUpdateIncomingChanges.Show(
                        mWkInfo,
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.IncomingChangesNotificationText, branch.Name),
                        PlasticLocalization.GetString(bHasPendingChanges ?
                            PlasticLocalization.Name.IncomingChangesNotificationMergeAction :
                            PlasticLocalization.Name.UpdateButton),
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.IncomingChangesNotificationTooltip,
                            branch.Changeset, branch.Name, metadata.ChangesetId),
                        bHasPendingChanges ? Severity.Alert : Severity.Info,
                        bHasPendingChanges ? Action.ShowIncomingChanges : Action.Update);
                });
        }

        IPlasticTimer mTimer;

        readonly WorkspaceInfo mWkInfo;
        readonly IUpdateIncomingChanges mUpdateIncomingChanges;

        const int CHECK_INTERVAL_MS = 60000;
    }
}
