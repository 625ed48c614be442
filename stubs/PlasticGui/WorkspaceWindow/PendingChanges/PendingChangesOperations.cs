// Stand-in for the GUI library's operations of the pending changes view on the stand-in server:
// checkin (also to another branch), shelve, undo (also keeping the changes, or only the unchanged
// checkouts); each off the UI thread, with the view's progress, then the views refreshed.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.Update;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesOperations
    {
        public PendingChangesOperations(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IPendingChangesView pendingChangesView,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mPendingChangesView = pendingChangesView;
            mProgressControls = progressControls;
            mUpdateReport = updateReport;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
        }

        // The stand-in server checks in a workspace's pending merge links whole, never asking
        // for the rest of a merge's changes first.
        public bool HasAllMergeChangesRequiredError()
        {
            return false;
        }

        public void Checkin(
            List<ChangeInfo> changesToCheckin,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            TaskToBeLinkedData taskToBeLinkedData,
            Action afterFinishedOperationDelegate,
            SuccessOperationDelegateForCreatedChangeset successOperationDelegate)
        {
            List<string> paths = GetPaths(changesToCheckin);

            RunCreatingChangeset(
                PlasticLocalization.Name.CheckinButton,
                () => Workspaces.Checkin(mWkInfo, paths, comment),
                changesToCheckin, afterFinishedOperationDelegate, successOperationDelegate);
        }

        // A new branch starts at the workspace's changeset, so the changes move there as they
        // are; an existing one is switched to bringing the changes along.
        public void CheckinChangesToADifferentBranch(
            MoveChangesMode moveChangesMode,
            BranchInfo targetBranch,
            List<ChangeInfo> changesToCheckin,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            TaskToBeLinkedData taskToBeLinkedData,
            Action afterFinishedOperationDelegate,
            SuccessOperationDelegateForCreatedChangeset successOperationDelegate)
        {
            List<string> paths = GetPaths(changesToCheckin);
            List<string> reportLines = new List<string>();

            RunCreatingChangeset(
                PlasticLocalization.Name.CheckinButton,
                () =>
                {
                    reportLines = MoveToBranch(targetBranch);

                    if (moveChangesMode != MoveChangesMode.CheckinChanges)
                        return null;

                    return Workspaces.Checkin(mWkInfo, paths, comment);
                },
                changesToCheckin,
                () =>
                {
                    mWorkspaceWindow.UpdateTitle();

                    if (reportLines.Count > 0)
                        mUpdateReport.Show(mWkInfo, reportLines);

                    if (afterFinishedOperationDelegate != null)
                        afterFinishedOperationDelegate();
                },
                successOperationDelegate);
        }

        // The shelved changes stay in the workspace.
        public void Shelve(
            List<ChangeInfo> changesToShelve,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            Action openShelvesViewDelegate,
            Action cancelOperationDelegate,
            Action afterFinishedOperationDelegate,
            SuccessOperationDelegateForCreatedChangeset successOperationDelegate)
        {
            List<string> paths = GetPaths(changesToShelve);

            RunCreatingChangeset(
                PlasticLocalization.Name.ShelveButton,
                () => Workspaces.Shelve(mWkInfo, paths, comment),
                null, afterFinishedOperationDelegate, successOperationDelegate);
        }

        public void Undo(
            List<ChangeInfo> changesToUndo,
            List<ChangeInfo> dependenciesCandidates,
            int pendingMergeLinksCount,
            bool bKeepLocalChanges,
            Action cancelOperationDelegate,
            Action afterFinishedOperationDelegate)
        {
            List<string> paths = GetPaths(changesToUndo);

            Run(PlasticLocalization.Name.UndoButton,
                () =>
                {
                    if (bKeepLocalChanges)
                        UndoCheckouts(paths);
                    else
                        Workspaces.Undo(mWkInfo, paths);
                },
                changesToUndo, afterFinishedOperationDelegate);
        }

        // Only the checkouts whose content is still the loaded one are undone.
        public void UndoUnchanged(
            List<ChangeInfo> changesToUndo,
            Action cancelOperationDelegate,
            Action afterFinishedOperationDelegate)
        {
            List<ChangeInfo> unchanged = changesToUndo.Where(c =>
                (c.ChangeTypes & ChangeTypes.CheckedOut) != 0 &&
                (c.ChangeTypes & ChangeTypes.Changed) == 0).ToList();

            List<string> paths = GetPaths(unchanged);

            Run(PlasticLocalization.Name.UndoUnchangedMenuItem,
                () =>
                {
                    if (paths.Count > 0)
                        Workspaces.Undo(mWkInfo, paths);
                },
                unchanged, afterFinishedOperationDelegate);
        }

        void UndoCheckouts(List<string> paths)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(mWkInfo);

            foreach (string path in paths)
                metadata.CheckedOut.Remove(Workspaces.ToWorkspacePath(mWkInfo.ClientPath, path));

            metadata.Save(mWkInfo.ClientPath);
        }

        List<string> MoveToBranch(BranchInfo targetBranch)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(mWkInfo);
            RepositorySpec repSpec = Workspaces.GetRepositorySpec(mWkInfo);

            if (Repository.FindBranch(Store.Load(repSpec), targetBranch.Name) != null)
                return Workspaces.SwitchToBranch(mWkInfo, targetBranch.Name);

            Repository.CreateBranch(repSpec, targetBranch.Name, metadata.ChangesetId, string.Empty);
            metadata.BranchName = targetBranch.Name;
            metadata.Save(mWkInfo.ClientPath);
            return new List<string>();
        }

        void RunCreatingChangeset(
            PlasticLocalization.Name operationName,
            Func<ChangesetInfo> operation,
            List<ChangeInfo> changesToClean,
            Action afterFinishedOperationDelegate,
            SuccessOperationDelegateForCreatedChangeset successOperationDelegate)
        {
            ChangesetInfo created = null;

            Run(operationName,
                () => created = operation(),
                changesToClean,
                () =>
                {
                    if (changesToClean != null)
                    {
                        mPendingChangesView.ClearComments();
                        mPendingChangesView.CleanLinkedTasks();
                        // the workspace is on the new changeset now: the topbar shows it
                        mWorkspaceWindow.UpdateTitle();
                    }

                    if (afterFinishedOperationDelegate != null)
                        afterFinishedOperationDelegate();

                    // the changesets list shows the new changeset
                    if (created != null)
                        mWorkspaceWindow.RefreshView(ViewType.ChangesetsView);

                    if (created != null && successOperationDelegate != null)
                        successOperationDelegate(
                            Workspaces.GetRepositorySpec(mWkInfo), created.ChangesetId);

                    // the review windows of the branch show the new changeset; a comment that
                    // applies a change request names it
                    if (created != null && mOpenedCodeReviewWindows != null)
                        mOpenedCodeReviewWindows.UpdateWindows(
                            Workspaces.GetRepositorySpec(mWkInfo), created.BranchId,
                            created.Comment != null && created.Comment.Contains("[apply-change:"));
                });
        }

        void Run(
            PlasticLocalization.Name operationName,
            Action operation,
            List<ChangeInfo> changesToClean,
            Action afterFinishedOperationDelegate)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(operationName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    operation();
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (changesToClean != null)
                        mPendingChangesView.CleanCheckedElements(changesToClean);

                    Refresh();

                    if (afterFinishedOperationDelegate != null)
                        afterFinishedOperationDelegate();
                });
        }

        void Refresh()
        {
            mWorkspaceWindow.RefreshView(ViewType.ItemsView);
            mWorkspaceWindow.RefreshView(ViewType.PendingChangesView);

            if (mPendingChangesUpdater != null)
                mPendingChangesUpdater.Update(DateTime.Now);

            if (mIncomingChangesUpdater != null)
                mIncomingChangesUpdater.Update(DateTime.Now);

            if (mShelvedChangesUpdater != null)
                mShelvedChangesUpdater.Update(DateTime.Now);
        }

        // A move is named by both its paths.
        static List<string> GetPaths(List<ChangeInfo> changes)
        {
            return changes.SelectMany(c => new[] { c.Path, c.OldPath })
                .Where(p => !string.IsNullOrEmpty(p)).ToList();
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IPendingChangesView mPendingChangesView;
        readonly IProgressControls mProgressControls;
        readonly IUpdateReport mUpdateReport;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
    }
}
