// Stands in for the GUI library's "checkout" of changes found on disk: the changed files are
// checked out, so their local content becomes a pending change.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Items;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class ApplyLocalChangesOperation
    {
        public ApplyLocalChangesOperation(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IPendingChangesView pendingChangesView,
            IProgressControls progressControls,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mProgressControls = progressControls;
            mPendingChangesUpdater = pendingChangesUpdater;
        }

        public void ApplyLocalChanges(
            List<ChangeInfo> changes,
            List<ChangeInfo> allChanges,
            Action<List<ChangeInfo>> successOperationDelegate)
        {
            List<ChangeInfo> toCheckout = changes.Where(c => c.IsControlled() &&
                (c.ChangeTypes & (ChangeTypes.CheckedOut | ChangeTypes.Added | ChangeTypes.Deleted)) == 0)
                .ToList();

            ItemOperationRunner.Run(
                mWorkspaceWindow, null, mProgressControls,
                () => Workspaces.Checkout(mWkInfo, toCheckout.Select(c => c.Path)),
                null, mPendingChangesUpdater,
                () => successOperationDelegate(toCheckout));
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IProgressControls mProgressControls;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
    }
}
