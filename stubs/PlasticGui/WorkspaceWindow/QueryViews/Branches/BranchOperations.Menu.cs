// Stand-in for the GUI library's branch operations behind the branch menus: create, switch,
// merge, rename, hide, unhide and delete branches, and create reviews and merge requests.
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.Update;
using PlasticGui.WorkspaceWindow.Update.SwitchController;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public enum BranchSelectionHiddenState
    {
        AllVisible,
        AllHidden,
        Mixed
    }

    public enum DeleteBranchOptions
    {
        None
    }

    public partial class BranchOperations
    {
        public BranchOperations(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IMergeViewLauncher mergeViewLauncher,
            IQueryRefreshableView view,
            ViewType viewType,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            IApplyShelveReport applyShelveReport,
            IContinueWithPendingChangesQuestionerBuilder continueQuestionerBuilder,
            IShelvePendingChangesQuestionerBuilder shelveQuestionerBuilder,
            IApplyShelveWithConflictsQuestionerBuilder applyShelveQuestionerBuilder,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IEnableSwitchAndShelveFeature enableSwitchAndShelveFeature)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mMergeViewLauncher = mergeViewLauncher;
            mView = view;
            mViewType = viewType;
            mProgressControls = progressControls;
            mSwitchController = new SwitchController(
                wkInfo, workspaceWindow, updateReport, applyShelveReport,
                continueQuestionerBuilder, shelveQuestionerBuilder, applyShelveQuestionerBuilder,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                null, enableSwitchAndShelveFeature);
        }

        public static bool IsTopLevelBranch(BranchInfo branch)
        {
            return branch != null && branch.Name.LastIndexOf('/') == 0;
        }

        public void CreateBranch(
            BranchCreationData data,
            EndOperationDelegateForUpdatedItems switchSuccessDelegate,
            IProgressControls switchProgressControls)
        {
            if (data == null || !data.Result)
                return;

            BranchInfo created = null;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.CreatingBranch,
                () => created = Repository.CreateBranch(
                    data.RepSpec, data.FullBranchName, GetBaseChangesetId(data), data.Comment),
                () =>
                {
                    RefreshViews();

                    if (data.SwitchToBranch)
                        SwitchToBranch(data.RepSpec, created, switchSuccessDelegate, switchProgressControls);
                });
        }

        // Changeset -1 asks for the base branch's last changeset, as it is when the branch is made.
        static long GetBaseChangesetId(BranchCreationData data)
        {
            if (data.ChangesetId != -1)
                return data.ChangesetId;

            return Plastic.API.GetBranchInfo(data.RepSpec, data.BaseBranch.GUID).Changeset;
        }

        public void SwitchToBranch(
            RepositorySpec repSpec,
            BranchInfo branch,
            EndOperationDelegateForUpdatedItems successDelegate,
            IProgressControls progressControls)
        {
            mSwitchController.SwitchToBranch(
                repSpec, branch, progressControls ?? mProgressControls, successDelegate,
                SwitchController.RefreshOptions.PendingChanges |
                SwitchController.RefreshOptions.IncomingChanges |
                SwitchController.RefreshOptions.ShelvedChanges);
        }

        public void MergeBranch(RepositorySpec repSpec, BranchInfo branch)
        {
            mMergeViewLauncher.MergeFrom(repSpec, branch, EnumMergeType.Merge, false);
        }

        public void CherrypickBranch(RepositorySpec repSpec, BranchInfo branch)
        {
            mMergeViewLauncher.MergeFrom(repSpec, branch, EnumMergeType.ChangesetCherryPick, false);
        }

        public void RenameBranch(BranchRenameData data)
        {
            if (data == null || !data.Result)
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.RenamingBranch,
                () => Repository.RenameBranch(data.RepSpec, data.BranchInfo.Id, data.NewName),
                () =>
                {
                    RefreshViews();
                    mWorkspaceWindow.UpdateTitle();
                });
        }

        public void HideBranch(
            IList<RepositorySpec> repSpecs,
            IList<BranchInfo> branches,
            bool bKeepViewRows,
            System.Action afterHideDelegate)
        {
            SetHidden(repSpecs, branches, true, PlasticLocalization.Name.HidingBranches, () =>
            {
                if (!bKeepViewRows)
                    RefreshViews();

                if (afterHideDelegate != null)
                    afterHideDelegate();
            });
        }

        public void UnhideBranch(IList<RepositorySpec> repSpecs, IList<BranchInfo> branches)
        {
            SetHidden(repSpecs, branches, false, PlasticLocalization.Name.UnhidingBranches, RefreshViews);
        }

        // Branches that can't go are reported when the others are gone; when hiding them is
        // possible (they aren't listed as hidden already), the message says so.
        public void DeleteBranch(
            IList<RepositorySpec> repSpecs,
            IList<BranchInfo> branches,
            DeleteBranchOptions options,
            bool bCanHideUndeletable)
        {
            List<string> errors = new List<string>();

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.DeletingBranches,
                () =>
                {
                    for (int i = 0; i < branches.Count; i++)
                    {
                        try
                        {
                            Repository.DeleteBranch(repSpecs[i], branches[i].Id);
                        }
                        catch (System.Exception ex)
                        {
                            errors.Add(ex.Message);
                        }
                    }
                },
                () =>
                {
                    RefreshViews();

                    if (errors.Count == 0)
                        return;

                    if (bCanHideUndeletable)
                        errors.Add(PlasticLocalization.GetString(
                            PlasticLocalization.Name.HideUndeletableBranchesHint));

                    GuiMessage.ShowError(string.Join(System.Environment.NewLine, errors));
                });
        }

        public void CreateReview(
            RepositorySpec repSpec, BranchInfo branch, ILaunchCodeReviewWindow launcher)
        {
            ReviewInfo review = null;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.CreatingCodeReview,
                () => review = Reviews.Create(
                    repSpec, branch.Name, string.Empty, ObjectType.Branch, branch.Id, -1,
                    false, MergeRequestStatus.Open, new List<SEID>()),
                () =>
                {
                    mWorkspaceWindow.RefreshView(ViewType.CodeReviewsView);
                    launcher.Show(mWkInfo, repSpec, review, branch, false);
                });
        }

        public void CreateMergeRequest(
            RepositorySpec repSpec, MergeRequestCreationData data, ILaunchCodeReviewWindow launcher)
        {
            PlasticGui.WorkspaceWindow.MergeRequest.CreateMergeRequest.Run(
                mWkInfo, repSpec, data, mWorkspaceWindow, mProgressControls, launcher);
        }

        // The branch's head is merged into the destination on the server; no destination
        // chosen, nothing to do.
        public void MergeToBranch(RepositorySpec repSpec, BranchInfo branch, BranchInfo destination)
        {
            if (destination == null)
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.MergingToBranch,
                () => Merges.MergeTo(repSpec, branch.Changeset, destination.Name,
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeToComment, branch.Name, destination.Name)),
                RefreshViews);
        }

        void SetHidden(
            IList<RepositorySpec> repSpecs,
            IList<BranchInfo> branches,
            bool bHidden,
            PlasticLocalization.Name progressMessage,
            System.Action afterOperation)
        {
            RepObjectOperation.Run(mProgressControls, progressMessage,
                () =>
                {
                    for (int i = 0; i < branches.Count; i++)
                        Repository.SetBranchHidden(repSpecs[i], branches[i].Id, bHidden);
                },
                afterOperation);
        }

        void RefreshViews()
        {
            if (mView != null)
                mView.RefreshAndSelect(null);

            if (mViewType != ViewType.BranchesView)
                mWorkspaceWindow.RefreshView(ViewType.BranchesView);
            if (mViewType != ViewType.BranchExplorerView)
                mWorkspaceWindow.RefreshView(ViewType.BranchExplorerView);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly IQueryRefreshableView mView;
        readonly ViewType mViewType;
        readonly IProgressControls mProgressControls;
        readonly SwitchController mSwitchController;
    }
}
