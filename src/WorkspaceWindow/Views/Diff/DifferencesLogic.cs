using System;
using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.CM.SemanticMerge;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Fills a diff tree with the differences of a repository object: a changeset's against its
    /// parent, a branch's since its base or, in the pending to integrate mode, those of the
    /// branch's changes that its parent branch does not have yet. It also keeps the semantic
    /// differences the diff viewer found for the files shown.
    /// </summary>
    internal partial class DifferencesLogic
    {
        internal static DifferencesLogic BuildForDetailsView(
            DiffTreeView diffTreeView,
            DiffModeSelector diffModeSelector,
            IProgressControls progressControls,
            Action afterFillDiffs)
        {
            DifferencesLogic result = new DifferencesLogic();
            result.mDiffTreeView = diffTreeView;
            result.mDiffModeSelector = diffModeSelector;
            result.mProgressControls = progressControls;
            result.mAfterFillDiffs = afterFillDiffs;
            return result;
        }

        /// <summary>
        /// Only the newest request fills the tree; one that finishes late is dropped.
        /// </summary>
        internal void FillData(RepositorySpec repSpec, RepObjectInfo repObject)
        {
            mRepSpec = repSpec;
            mRepObject = repObject;
            mSemanticDiffInfo = null;

            int request = ++mRequest;
            bool bPendingToIntegrate =
                mDiffModeSelector.SelectedSegment == DiffModeSelector.PENDING_TO_INTEGRATE_SEGMENT;
            List<ClientDiffInfo> diffs = null;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.LoadingMessage));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    diffs = CalculateDiffs(repSpec, repObject, bPendingToIntegrate);
                },
                delegate
                {
                    if (request != mRequest)
                        return;

                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mDiffTreeView.SetDiffs(diffs);

                    if (mAfterFillDiffs != null)
                        mAfterFillDiffs();
                });
        }

        internal void OnDiffModeChanged()
        {
            if (mRepObject == null)
                return;

            FillData(mRepSpec, mRepObject);
        }

        internal SemanticDiffInfo GetSemanticDiffInfo()
        {
            return mSemanticDiffInfo;
        }

        internal void UpdateSemanticDiffInfo(SemanticDiffInfo semanticDiffInfo)
        {
            mSemanticDiffInfo = semanticDiffInfo;
        }

        static List<ClientDiffInfo> CalculateDiffs(
            RepositorySpec repSpec, RepObjectInfo repObject, bool bPendingToIntegrate)
        {
            List<FileDifference> differences = new List<FileDifference>();

            ChangesetInfo changeset = repObject as ChangesetInfo;
            if (changeset != null)
                differences = RepositoryDifferences.Calculate(
                    repSpec, changeset.ParentId, changeset.ChangesetId, false);

            BranchInfo branch = repObject as BranchInfo;
            if (branch != null)
                differences = CalculateBranchDiffs(repSpec, branch, bPendingToIntegrate);

            MountPointWithPath mount = new MountPointWithPath(new MountPoint(repSpec, "/"));

            List<ClientDiffInfo> result = new List<ClientDiffInfo>();
            foreach (FileDifference difference in differences)
                result.Add(new ClientDiffInfo(mount, difference));
            return result;
        }

        static List<FileDifference> CalculateBranchDiffs(
            RepositorySpec repSpec, BranchInfo branch, bool bPendingToIntegrate)
        {
            List<FileDifference> branchDiffs = RepositoryDifferences.Calculate(
                repSpec, RepositoryDifferences.GetBranchBase(repSpec, branch), branch.Changeset, false);

            if (!bPendingToIntegrate || branch.ParentId < 0)
                return branchDiffs;

            BranchInfo parent = Plastic.API.GetBranchInfo(
                Plastic.API.GetRepositoryInfo(repSpec), branch.ParentId);

            HashSet<string> branchPaths = new HashSet<string>();
            foreach (FileDifference difference in branchDiffs)
                branchPaths.Add(difference.Path);

            return RepositoryDifferences.Calculate(repSpec, parent.Changeset, branch.Changeset, false)
                .FindAll(difference => branchPaths.Contains(difference.Path));
        }

        int mRequest;
        RepositorySpec mRepSpec;
        RepObjectInfo mRepObject;
        SemanticDiffInfo mSemanticDiffInfo;

        DiffTreeView mDiffTreeView;
        DiffModeSelector mDiffModeSelector;
        IProgressControls mProgressControls;
        Action mAfterFillDiffs;
    }
}
