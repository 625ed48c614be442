// Stand-in for the GUI library's update of a workspace to its branch's head on the stand-in
// server, with the workspace window's progress panel, the update report of the items that kept
// their local changes, and the views refreshed afterwards.
using System;
using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Update
{
    public class UpdateWorkspaceOperation : IProgressOperation
    {
        public enum UpdateType
        {
            Start,
            Workspace,
            WorkspaceReload
        }

        [Flags]
        public enum RefreshOptions
        {
            None = 0,
            PendingChanges = 1,
            IncomingChanges = 2,
            ShelvedChanges = 4
        }

        public UpdateWorkspaceOperation(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IUpdateReport updateReport,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mUpdateReport = updateReport;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
        }

        public void Run(
            UpdateType updateType,
            IProgressControls progressControls,
            Action successOperationDelegate)
        {
            Run(updateType, progressControls, successOperationDelegate,
                RefreshOptions.PendingChanges | RefreshOptions.IncomingChanges |
                RefreshOptions.ShelvedChanges);
        }

        // The update runs on a waiter thread while the window shows its progress panel; a failure
        // stays in the panel (with retry) until the user closes it.
        public void Run(
            UpdateType updateType,
            IProgressControls progressControls,
            Action successOperationDelegate,
            RefreshOptions refreshOptions)
        {
            mRetry = () => Run(updateType, progressControls, successOperationDelegate, refreshOptions);

            mWorkspaceWindow.ShowProgress(this);
            mWorkspaceWindow.RefreshProgress(new ProgressData
            {
                Status = PlasticLocalization.GetString(PlasticLocalization.Name.Updating)
            });

            List<string> reportLines = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    reportLines = Workspaces.Update(mWkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        mWorkspaceWindow.RefreshProgress(new ProgressData
                        {
                            Status = waiter.Exception.Message,
                            HasExceptionOccurred = true,
                            IsRetryAvailable = true
                        });
                        return;
                    }

                    mWorkspaceWindow.EndProgress();
                    Refresh(refreshOptions);

                    if (reportLines.Count > 0)
                        mUpdateReport.Show(mWkInfo, reportLines);

                    if (successOperationDelegate != null)
                        successOperationDelegate();
                });
        }

        void IProgressOperation.Close()
        {
            mWorkspaceWindow.EndProgress();
        }

        void IProgressOperation.Retry()
        {
            mWorkspaceWindow.EndProgress();
            mRetry();
        }

        void Refresh(RefreshOptions refreshOptions)
        {
            mWorkspaceWindow.UpdateTitle();
            mWorkspaceWindow.RefreshView(ViewType.ItemsView);

            if ((refreshOptions & RefreshOptions.PendingChanges) != 0 && mPendingChangesUpdater != null)
                mPendingChangesUpdater.Update(DateTime.Now);

            if ((refreshOptions & RefreshOptions.IncomingChanges) != 0 && mIncomingChangesUpdater != null)
                mIncomingChangesUpdater.Update(DateTime.Now);

            if ((refreshOptions & RefreshOptions.ShelvedChanges) != 0 && mShelvedChangesUpdater != null)
                mShelvedChangesUpdater.Update(DateTime.Now);
        }

        Action mRetry;

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IUpdateReport mUpdateReport;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
    }
}
