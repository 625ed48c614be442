// Stand-in for the GUI library's label operations behind the label menus: create, rename and
// delete labels, load a label in the workspace, merge from it, branch from it.
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.Update;
using PlasticGui.WorkspaceWindow.Update.SwitchController;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.QueryViews.Labels
{
    public class LabelOperations
    {
        public LabelOperations(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IMergeViewLauncher mergeViewLauncher,
            IRefreshableView view,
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
            mBranchOperations = new BranchOperations(
                wkInfo, workspaceWindow, mergeViewLauncher, null, viewType,
                progressControls, updateReport, applyShelveReport,
                continueQuestionerBuilder, shelveQuestionerBuilder, applyShelveQuestionerBuilder,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                enableSwitchAndShelveFeature);
        }

        public void CreateLabel(
            LabelCreationData data, Action successDelegate, IProgressControls progressControls)
        {
            if (data == null || !data.Result)
                return;

            RepObjectOperation.Run(progressControls ?? mProgressControls,
                PlasticLocalization.Name.CreatingLabel,
                () => Repository.CreateLabel(data.RepSpec, data.Name, data.ChangesetId, data.Comment),
                () =>
                {
                    RefreshViews();

                    if (successDelegate != null)
                        successDelegate();
                });
        }

        // The workspace gets the labelled content, with its pending changes handled as in a switch.
        public void ApplyLabelToWorkspace(RepositorySpec repSpec, MarkerInfo label)
        {
            SwitchToLabel(repSpec, label, null, null);
        }

        public void SwitchToLabel(
            RepositorySpec repSpec,
            MarkerInfo label,
            EndOperationDelegateForUpdatedItems successDelegate,
            IProgressControls progressControls)
        {
            mSwitchController.SwitchToLabel(
                repSpec, label, progressControls ?? mProgressControls, successDelegate,
                SwitchController.RefreshOptions.PendingChanges |
                SwitchController.RefreshOptions.IncomingChanges |
                SwitchController.RefreshOptions.ShelvedChanges);
        }

        public void MergeLabel(RepositorySpec repSpec, MarkerInfo label)
        {
            mMergeViewLauncher.MergeFrom(repSpec, label, EnumMergeType.Merge, false);
        }

        public void CreateBranchFromLabel(
            BranchCreationData data,
            EndOperationDelegateForUpdatedItems switchSuccessDelegate,
            IProgressControls switchProgressControls)
        {
            mBranchOperations.CreateBranch(data, switchSuccessDelegate, switchProgressControls);
        }

        public void RenameLabel(LabelRenameData data)
        {
            if (data == null || !data.Result)
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.RenamingLabel,
                () => Repository.RenameLabel(data.RepSpec, data.LabelInfo.Id, data.NewName),
                RefreshViews);
        }

        public void DeleteLabel(IList<RepositorySpec> repSpecs, IList<MarkerExtendedInfo> labels)
        {
            if (!GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteLabelsTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeleteLabelsQuestion, labels.Count),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton)))
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.DeletingLabels,
                () =>
                {
                    for (int i = 0; i < labels.Count; i++)
                        Repository.DeleteObject(repSpecs[i], labels[i].Id);
                },
                RefreshViews);
        }

        public void MergeToLabel(RepositorySpec repSpec, MarkerInfo label, BranchInfo destination)
        {
            if (destination == null)
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.MergingToBranch,
                () => Merges.MergeTo(repSpec, label.Changeset, destination.Name,
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeToComment, label.Name, destination.Name)),
                RefreshViews);
        }

        void RefreshViews()
        {
            if (mView != null)
                mView.Refresh();

            if (mViewType != ViewType.LabelsView)
                mWorkspaceWindow.RefreshView(ViewType.LabelsView);
            if (mViewType != ViewType.BranchExplorerView)
                mWorkspaceWindow.RefreshView(ViewType.BranchExplorerView);
        }

        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly IRefreshableView mView;
        readonly ViewType mViewType;
        readonly IProgressControls mProgressControls;
        readonly SwitchController mSwitchController;
        readonly BranchOperations mBranchOperations;
    }
}
