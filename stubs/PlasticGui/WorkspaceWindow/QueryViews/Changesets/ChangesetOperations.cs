// Stand-in for the GUI library's changeset operations behind the changeset menus: branch and
// label a changeset, switch to it, merge from it, move it to another branch, delete it.
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.Update;
using PlasticGui.WorkspaceWindow.Update.SwitchController;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public class ChangesetOperations
    {
        public ChangesetOperations(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            IApplyShelveReport applyShelveReport,
            IContinueWithPendingChangesQuestionerBuilder continueQuestionerBuilder,
            IShelvePendingChangesQuestionerBuilder shelveQuestionerBuilder,
            IApplyShelveWithConflictsQuestionerBuilder applyShelveQuestionerBuilder,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            IEnableSwitchAndShelveFeature enableSwitchAndShelveFeature)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mMergeViewLauncher = mergeViewLauncher;
            mProgressControls = progressControls;
            mSwitchController = new SwitchController(
                wkInfo, workspaceWindow, updateReport, applyShelveReport,
                continueQuestionerBuilder, shelveQuestionerBuilder, applyShelveQuestionerBuilder,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                switcher, enableSwitchAndShelveFeature);
            mBranchOperations = new BranchOperations(
                wkInfo, workspaceWindow, mergeViewLauncher, null, ViewType.ChangesetsView,
                progressControls, updateReport, applyShelveReport,
                continueQuestionerBuilder, shelveQuestionerBuilder, applyShelveQuestionerBuilder,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                enableSwitchAndShelveFeature);
        }

        public void CreateCodeReview(
            RepositorySpec repSpec, ChangesetInfo changeset, ILaunchCodeReviewWindow launcher)
        {
            ReviewInfo review = null;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.CreatingCodeReview,
                () => review = Reviews.Create(
                    repSpec, changeset.Comment, string.Empty, ObjectType.Changeset, changeset.Id, -1,
                    false, MergeRequestStatus.Open, new List<SEID>()),
                () =>
                {
                    mWorkspaceWindow.RefreshView(ViewType.CodeReviewsView);
                    launcher.Show(mWkInfo, repSpec, review, changeset, false);
                });
        }

        public void CreateBranch(
            BranchCreationData data,
            EndOperationDelegateForUpdatedItems switchSuccessDelegate,
            IProgressControls switchProgressControls)
        {
            mBranchOperations.CreateBranch(data, switchSuccessDelegate, switchProgressControls);
        }

        public void LabelChangeset(ChangesetLabelData data)
        {
            if (data == null || !data.Result)
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.CreatingLabel,
                () => Repository.CreateLabel(data.RepSpec, data.Name, data.ChangesetId, data.Comment),
                () => RefreshViews(ViewType.LabelsView));
        }

        public void SwitchToChangeset(
            RepositorySpec repSpec,
            ChangesetInfo changeset,
            EndOperationDelegateForUpdatedItems successDelegate,
            IProgressControls progressControls)
        {
            mSwitchController.SwitchToChangeset(
                repSpec, changeset, progressControls ?? mProgressControls, successDelegate,
                SwitchController.RefreshOptions.PendingChanges |
                SwitchController.RefreshOptions.IncomingChanges |
                SwitchController.RefreshOptions.ShelvedChanges);
        }

        public void MergeChangeset(RepositorySpec repSpec, ChangesetInfo changeset)
        {
            mMergeViewLauncher.MergeFrom(repSpec, changeset, EnumMergeType.Merge, false);
        }

        public void CherryPickChangeset(RepositorySpec repSpec, ChangesetInfo changeset)
        {
            mMergeViewLauncher.MergeFrom(repSpec, changeset, EnumMergeType.ChangesetCherryPick, false);
        }

        public void SubtractiveChangeset(RepositorySpec repSpec, ChangesetInfo changeset)
        {
            mMergeViewLauncher.MergeFrom(repSpec, changeset, EnumMergeType.ChangesetSubtractive, false);
        }

        public void SubtractiveChangesetInterval(
            RepositorySpec repSpec, ChangesetInfo first, ChangesetInfo second)
        {
            MergeInterval(repSpec, first, second, EnumMergeType.ChangesetSubtractive);
        }

        public void CherryPickChangesetInterval(
            RepositorySpec repSpec, ChangesetInfo first, ChangesetInfo second)
        {
            MergeInterval(repSpec, first, second, EnumMergeType.IntervalCherryPick);
        }

        public void MoveChangeset(
            RepositorySpec repSpec,
            ChangesetInfo changeset,
            BranchInfo targetBranch,
            Action successDelegate,
            IProgressControls progressControls)
        {
            RepObjectOperation.Run(progressControls ?? mProgressControls,
                PlasticLocalization.Name.MovingChangesets,
                () => Repository.MoveChangesets(repSpec, changeset.ChangesetId, targetBranch),
                () =>
                {
                    RefreshViews(ViewType.BranchesView);

                    if (successDelegate != null)
                        successDelegate();
                });
        }

        public void DeleteChangeset(
            RepositorySpec repSpec,
            ChangesetInfo changeset,
            Action successDelegate,
            IProgressControls progressControls)
        {
            if (!GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteChangesetTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeleteChangesetQuestion, changeset.ChangesetId),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton)))
                return;

            RepObjectOperation.Run(progressControls ?? mProgressControls,
                PlasticLocalization.Name.DeletingChangeset,
                () => Repository.DeleteChangeset(repSpec, changeset.ChangesetId),
                () =>
                {
                    RefreshViews(ViewType.BranchesView);

                    if (successDelegate != null)
                        successDelegate();
                });
        }

        public void MergeToChangeset(
            RepositorySpec repSpec, ChangesetInfo changeset, BranchInfo destination)
        {
            if (destination == null)
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.MergingToBranch,
                () => Merges.MergeTo(repSpec, changeset.ChangesetId, destination.Name,
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeToComment,
                        "cs:" + changeset.ChangesetId, destination.Name)),
                () => RefreshViews(ViewType.BranchesView));
        }

        // The later changeset is the source; the earlier one bounds the interval.
        void MergeInterval(
            RepositorySpec repSpec, ChangesetInfo first, ChangesetInfo second, EnumMergeType mergeType)
        {
            bool bFirstIsLater = first.ChangesetId > second.ChangesetId;

            mMergeViewLauncher.MergeFromInterval(
                repSpec, bFirstIsLater ? first : second, bFirstIsLater ? second : first,
                mergeType, false);
        }

        void RefreshViews(ViewType otherView)
        {
            mWorkspaceWindow.RefreshView(ViewType.ChangesetsView);
            mWorkspaceWindow.RefreshView(ViewType.BranchExplorerView);
            mWorkspaceWindow.RefreshView(otherView);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly IProgressControls mProgressControls;
        readonly SwitchController mSwitchController;
        readonly BranchOperations mBranchOperations;
    }
}
