// Stand-in for the GUI library's pending changes checker: on each update and on a timer it reads
// the workspace status in the background and tells the notice to show (with the status) or hide.
using System;

using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow
{
    public class PendingChangesUpdater : IPendingChangesUpdater
    {
        public PendingChangesUpdater(
            WorkspaceInfo wkInfo,
            IUpdatePendingChanges updatePendingChanges)
        {
            mWkInfo = wkInfo;
            mUpdatePendingChanges = updatePendingChanges;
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
            PendingChangesStatus status = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    status = new PendingChangesStatus(
                        GetStatus.ForWorkspace(
                            mWkInfo,
                            GetStatus.DefaultOptions(),
                            PendingChangesOptions.GetMovedMatchingOptions()),
                        Plastic.API.GetPendingMergeLinks(mWkInfo));
                },
                () =>
                {
                    if (waiter.Exception != null)
                        return;

                    CheckPendingChanges.CheckPendingChanges.UpdateNotification(
                        mWkInfo, mUpdatePendingChanges, status);
                });
        }

        IPlasticTimer mTimer;

        readonly WorkspaceInfo mWkInfo;
        readonly IUpdatePendingChanges mUpdatePendingChanges;

        const int CHECK_INTERVAL_MS = 30000;
    }
}
