// Stand-in for the GUI library's switch of a workspace to a branch, changeset or label: asks
// what to do with the pending changes (continue, or shelve and switch, or bring them), switches
// through the stand-in server, applies the destination's switch shelve and reports the result.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.Update;
using PlasticGui.WorkspaceWindow.Update.SwitchController;
using StandInServer;

namespace PlasticGui.WorkspaceWindow
{
    public delegate void EndOperationDelegateForUpdatedItems(IList reloadedUpdatableItems);

    public class SwitchController
    {
        [Flags]
        public enum RefreshOptions
        {
            None = 0,
            PendingChanges = 1,
            IncomingChanges = 2,
            ShelvedChanges = 4
        }

        public SwitchController(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IUpdateReport updateReport,
            IApplyShelveReport applyShelveReport,
            IContinueWithPendingChangesQuestionerBuilder continueQuestionerBuilder,
            IShelvePendingChangesQuestionerBuilder shelveQuestionerBuilder,
            IApplyShelveWithConflictsQuestionerBuilder applyShelveQuestionerBuilder,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IViewSwitcher switcher,
            IEnableSwitchAndShelveFeature enableSwitchAndShelveFeature)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mUpdateReport = updateReport;
            mApplyShelveReport = applyShelveReport;
            mContinueQuestionerBuilder = continueQuestionerBuilder;
            mShelveQuestionerBuilder = shelveQuestionerBuilder;
            mApplyShelveQuestionerBuilder = applyShelveQuestionerBuilder;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mSwitcher = switcher;
            mEnableSwitchAndShelveFeature = enableSwitchAndShelveFeature;
        }

        public void SwitchToBranch(
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            IProgressControls progressControls,
            EndOperationDelegateForUpdatedItems successOperationDelegate,
            RefreshOptions refreshOptions)
        {
            Switch(branchInfo.Name, branchInfo.Name,
                () => Workspaces.SwitchToBranch(mWkInfo, branchInfo.Name),
                progressControls, successOperationDelegate, refreshOptions);
        }

        public void SwitchToChangeset(
            RepositorySpec repSpec,
            ChangesetInfo changesetInfo,
            IProgressControls progressControls,
            EndOperationDelegateForUpdatedItems successOperationDelegate,
            RefreshOptions refreshOptions)
        {
            Switch("cs:" + changesetInfo.ChangesetId, changesetInfo.BranchName,
                () => Workspaces.SwitchToChangeset(mWkInfo, changesetInfo.ChangesetId),
                progressControls, successOperationDelegate, refreshOptions);
        }

        public void SwitchToLabel(
            RepositorySpec repSpec,
            MarkerInfo labelInfo,
            IProgressControls progressControls,
            EndOperationDelegateForUpdatedItems successOperationDelegate,
            RefreshOptions refreshOptions)
        {
            string branchName = Repository.GetChangeset(
                Store.Load(repSpec), labelInfo.Changeset).BranchName;

            Switch("lb:" + labelInfo.Name, branchName,
                () => Workspaces.SwitchToLabel(mWkInfo, labelInfo.Name),
                progressControls, successOperationDelegate, refreshOptions);
        }

        // The questions are asked on the calling (UI) thread before any work starts; the switch
        // and the shelves run on a waiter thread.
        void Switch(
            string dstObject,
            string dstBranch,
            Func<List<string>> switchOperation,
            IProgressControls progressControls,
            EndOperationDelegateForUpdatedItems successOperationDelegate,
            RefreshOptions refreshOptions)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(mWkInfo);
            RepositorySpec wkRepSpec = Workspaces.GetRepositorySpec(mWkInfo);
            string srcBranch = metadata.BranchName;

            bool bHasPendingChanges = Workspaces.GetStatus(mWkInfo).Any(c => c.IsControlled);
            bool bShelve = false;

            if (bHasPendingChanges)
            {
                if (IsSwitchAndShelveEnabled())
                {
                    ShelvePendingChangesAction action = mShelveQuestionerBuilder.Get()
                        .ShelvePendingChanges(
                            srcBranch, dstObject, true,
                            FindSwitchShelve(Store.Load(wkRepSpec), srcBranch) != null);

                    if (action == ShelvePendingChangesAction.Cancelled)
                        return;

                    bShelve = action == ShelvePendingChangesAction.Shelve;
                }
                else if (!mContinueQuestionerBuilder.Get(
                        PlasticLocalization.GetString(PlasticLocalization.Name.Switch),
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ShelveOrBringChangesMessage)).Confirm())
                {
                    return;
                }
            }

            if (progressControls != null)
                progressControls.ShowProgress(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Switch));

            List<string> reportLines = null;
            List<ItemError> applyErrors = new List<ItemError>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    if (bShelve)
                        ShelveForSwitch(wkRepSpec, srcBranch);

                    reportLines = switchOperation();

                    if (bShelve || !bHasPendingChanges)
                        ApplySwitchShelve(wkRepSpec, dstObject, dstBranch, applyErrors);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (progressControls != null)
                        progressControls.HideProgress();

                    Refresh(refreshOptions);

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (reportLines.Count > 0)
                        mUpdateReport.Show(mWkInfo, reportLines);

                    if (applyErrors.Count > 0)
                        mApplyShelveReport.Show(mWkInfo, applyErrors);

                    if (successOperationDelegate != null)
                        successOperationDelegate(reportLines);
                });
        }

        bool IsSwitchAndShelveEnabled()
        {
            if (mEnableSwitchAndShelveFeature != null && mEnableSwitchAndShelveFeature.IsEnabled())
                return true;

            return ClientConfig.Get().GetClientConfigData().PendingChangesOnSwitchAction
                == UserAction.Stash.ToString();
        }

        // The pending changes go to a shelve kept for the source branch (replacing the one kept
        // before), and the workspace is left without them.
        void ShelveForSwitch(RepositorySpec repSpec, string srcBranch)
        {
            ChangesetInfo previous = FindSwitchShelve(Store.Load(repSpec), srcBranch);

            Workspaces.Shelve(mWkInfo, null, GetSwitchShelveComment(srcBranch));
            Workspaces.Undo(mWkInfo, null);

            if (previous != null)
                DeleteShelve(repSpec, previous.ChangesetId);
        }

        // The shelve kept for the destination branch comes back to the workspace; when the
        // branch changed the same items since, the user is asked first.
        void ApplySwitchShelve(
            RepositorySpec repSpec, string dstObject, string dstBranch, List<ItemError> errors)
        {
            RepositoryData data = Store.Load(repSpec);
            ChangesetInfo shelve = FindSwitchShelve(data, dstBranch);

            if (shelve == null)
                return;

            if (HasConflicts(data, shelve) &&
                mApplyShelveQuestionerBuilder.Get().ApplyShelveWithConflicts(
                    dstObject, shelve.ChangesetId) != ApplyShelveWithConflictsAction.ApplyWithConflicts)
                return;

            try
            {
                Workspaces.ApplyShelve(mWkInfo, shelve.ChangesetId);
                DeleteShelve(repSpec, shelve.ChangesetId);
            }
            catch (Exception ex)
            {
                errors.Add(new ItemError(mWkInfo.ClientPath, ex));
            }
        }

        bool HasConflicts(RepositoryData data, ChangesetInfo shelve)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(mWkInfo);
            SortedDictionary<string, string> shelveBase = data.Trees[shelve.ParentId];

            foreach (string path in data.ShelveTrees[shelve.ChangesetId].Keys)
            {
                string baseHash;
                string currentHash;
                shelveBase.TryGetValue(path, out baseHash);
                metadata.Files.TryGetValue(path, out currentHash);

                if (baseHash != currentHash)
                    return true;
            }

            return false;
        }

        void Refresh(RefreshOptions refreshOptions)
        {
            mWorkspaceWindow.UpdateTitle();

            if ((refreshOptions & RefreshOptions.PendingChanges) != 0 && mPendingChangesUpdater != null)
                mPendingChangesUpdater.Update(DateTime.Now);

            if ((refreshOptions & RefreshOptions.IncomingChanges) != 0 && mIncomingChangesUpdater != null)
                mIncomingChangesUpdater.Update(DateTime.Now);

            if ((refreshOptions & RefreshOptions.ShelvedChanges) != 0 && mShelvedChangesUpdater != null)
                mShelvedChangesUpdater.Update(DateTime.Now);
        }

        internal static ChangesetInfo FindSwitchShelve(RepositoryData data, string branchName)
        {
            string comment = GetSwitchShelveComment(branchName);

            return data.Shelves.Where(s => s.BranchName == branchName && s.Comment == comment)
                .OrderByDescending(s => s.ChangesetId).FirstOrDefault();
        }

        static void DeleteShelve(RepositorySpec repSpec, long shelveId)
        {
            Store.Update(repSpec, data =>
            {
                data.Shelves.RemoveAll(s => s.ChangesetId == shelveId);
                return data.ShelveTrees.Remove(shelveId);
            });
        }

        static string GetSwitchShelveComment(string branchName)
        {
            return string.Format(SWITCH_SHELVE_COMMENT, branchName);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IUpdateReport mUpdateReport;
        readonly IApplyShelveReport mApplyShelveReport;
        readonly IContinueWithPendingChangesQuestionerBuilder mContinueQuestionerBuilder;
        readonly IShelvePendingChangesQuestionerBuilder mShelveQuestionerBuilder;
        readonly IApplyShelveWithConflictsQuestionerBuilder mApplyShelveQuestionerBuilder;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IViewSwitcher mSwitcher;
        readonly IEnableSwitchAndShelveFeature mEnableSwitchAndShelveFeature;

        const string SWITCH_SHELVE_COMMENT = "Pending changes shelved on switching from {0}";
    }
}
