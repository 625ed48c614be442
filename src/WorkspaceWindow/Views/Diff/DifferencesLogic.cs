/*
 * Fills a DiffTreeView with ClientDiff entries and keeps state derived from them.
 * BuildForCodeReview wires the diff viewer, the find in files button and the filter entry that
 * FillDiffs uses. BuildForDetailsView keeps only the tree and progress controls and adds the mode
 * selector and an after-fill callback used by the two-argument FillData. Both FillData overloads
 * compute the differences in a ThreadWaiter worker and touch the UI only in the after-operation
 * delegate, showing progress meanwhile and the exception message if the worker threw.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;

using AppUiFramework;
using AppUiFramework.DataGrid;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.CM.SemanticMerge;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Fills a diff panel's list with the differences of what it reviews, keeps the entries shown
    /// for the find in files, and enables the find in files button once there are some. For the
    /// details of a branch or changeset it lists a changeset's differences against its parent, a
    /// branch's since its base or, in the pending to integrate mode, those of the branch's
    /// changes that its parent branch does not have yet; it also keeps the semantic differences
    /// the diff viewer found for the files shown.
    /// </summary>
    internal class DifferencesLogic
    {
        /// <summary>
        /// The cached diff view entries for the list last passed to FillDiffs; Dispose replaces
        /// them with an empty list.
        /// </summary>
        internal IEnumerable ShownDiffsSet { get { return mShownDiffsSet; } }

        /// <summary>
        /// Builds the instance that FillDiffs and the four-argument FillData work with, since it
        /// holds the diff viewer, the find in files button and the filter entry they use.
        /// </summary>
        internal static DifferencesLogic BuildForCodeReview(
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            string pendingToIntegrateTrackEvent,
            DiffTreeView diffTreeView,
            DiffViewer diffViewer,
            ToggleButton skipMergeTrackingButton,
            ToggleButton pendingToIntegrateButton,
            Button findInFilesButton,
            FilterEntry filterEntry)
        {
            return new DifferencesLogic(
                progressControls, diffTreeView, diffViewer, findInFilesButton, filterEntry);
        }

        /// <summary>
        /// The selector is read by every two-argument FillData to choose the mode, and
        /// afterFillDiffs runs after each tree fill that succeeds.
        /// </summary>
        internal static DifferencesLogic BuildForDetailsView(
            DiffTreeView diffTreeView,
            DiffModeSelector diffModeSelector,
            IProgressControls progressControls,
            Action afterFillDiffs)
        {
            DifferencesLogic result = new DifferencesLogic(
                progressControls, diffTreeView, null, null, null);
            result.mDiffModeSelector = diffModeSelector;
            result.mAfterFillDiffs = afterFillDiffs;
            return result;
        }

        /// <summary>
        /// The details' differences of the object, in the mode the selector shows. Only the
        /// newest request fills the list; one that finishes late is dropped.
        /// </summary>
        internal void FillData(RepositorySpec repSpec, RepObjectInfo repObject)
        {
            mRepSpec = repSpec;
            mRepObject = repObject;
            mSemanticDiffInfo = null;

            // Each call takes a new request number. If FillData runs for A (request 1) and then
            // for B (request 2), A's late completion sees 1 != 2 and leaves the progress and the
            // tree to B.
            int request = ++mRequest;
            // The mode is read now, on the calling thread, so a later segment change does not
            // alter this run; OnDiffModeChanged starts a new run instead.
            bool bPendingToIntegrate =
                mDiffModeSelector.SelectedSegment == DiffModeSelector.PENDING_TO_INTEGRATE_SEGMENT;
            List<ClientDiff> diffs = null;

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
                    // A stale run returns without hiding the progress, since the newer request
                    // owns it.
                    if (request != mRequest)
                        return;

                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mDiffTreeView.Fill(diffs);

                    if (mAfterFillDiffs != null)
                        mAfterFillDiffs();
                });
        }

        /// <summary>
        /// Refills the last object in the newly selected mode; before the first FillData there is
        /// nothing to refill.
        /// </summary>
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

        /// <summary>
        /// Stored as given; the next two-argument FillData resets it to null.
        /// </summary>
        internal void UpdateSemanticDiffInfo(SemanticDiffInfo semanticDiffInfo)
        {
            mSemanticDiffInfo = semanticDiffInfo;
        }

        /// <summary>
        /// Computes the object's differences in the background and shows them, selecting the
        /// given item (the first one when none is given).
        /// </summary>
        internal void FillData(
            RepositorySpec repSpec,
            RepObjectInfo repObject,
            DiffViewEntryDescriptor selectedItem,
            IGetDifferences getDifferences)
        {
            // Written by the worker and read only in the after-operation delegate.
            List<ClientDiff> diffs = null;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.ComputingDiff));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Any object that is not a ChangesetInfo is cast to BranchInfo; a failing cast
                    // throws in the worker and is reported through waiter.Exception.
                    diffs = repObject is ChangesetInfo ?
                        getDifferences.ForChangeset(repSpec, (ChangesetInfo)repObject) :
                        getDifferences.ForBranch(repSpec, (BranchInfo)repObject);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    // Selection runs as the after-update callback, so it happens only once the
                    // tree has been refilled and filtered.
                    FillDiffs(repSpec, repObject, diffs, new BranchResolver(), false,
                        () => SelectItem(selectedItem));
                });
        }

        /// <summary>
        /// The tree is filled first, then the cached entries and the button state are taken from
        /// the same list, then the entry's filter text, if any, is applied to the new rows.
        /// </summary>
        internal void FillDiffs(
            RepositorySpec repSpec,
            RepObjectInfo repObject,
            List<ClientDiff> diffs,
            BranchResolver brResolver,
            bool bIsEntireBranch,
            Action afterUpdateDiffs)
        {
            mDiffTreeView.Fill(diffs);
            mShownDiffsSet = mDiffViewer.GetCachedDiffViewEntries(diffs);
            // Find in files needs at least one entry; an empty list disables the button.
            mFindInFilesButton.IsEnabled = diffs.Count > 0;

            if (!string.IsNullOrEmpty(mFilterEntry.Text))
                mDiffTreeView.DiffTree.ApplyFilter(new Filter(mFilterEntry.Text));

            // The viewer is told whether the list has any diffs, so it can tell an empty result
            // from a list with nothing selected.
            mDiffViewer.ShowNoItemsSelectedPanel(diffs.Count > 0);

            if (afterUpdateDiffs != null)
                afterUpdateDiffs();
        }

        /// <summary>
        /// Nothing is kept for the branch differences pending to integrate: their buttons stay
        /// hidden, since the stand-in server keeps no merge tracking to compute them.
        /// </summary>
        internal void ClearBranchDiffsToIntegrate()
        {
        }

        /// <summary>
        /// After this, ShownDiffsSet returns an empty list.
        /// </summary>
        internal void Dispose()
        {
            mShownDiffsSet = new List<DiffViewEntry>();
        }

        DifferencesLogic(
            IProgressControls progressControls,
            DiffTreeView diffTreeView,
            DiffViewer diffViewer,
            Button findInFilesButton,
            FilterEntry filterEntry)
        {
            mProgressControls = progressControls;
            mDiffTreeView = diffTreeView;
            mDiffViewer = diffViewer;
            mFindInFilesButton = findInFilesButton;
            mFilterEntry = filterEntry;
        }

        /// <summary>
        /// No descriptor means row 0; Math.Max turns any negative index from the lookup into row 0
        /// as well.
        /// </summary>
        void SelectItem(DiffViewEntryDescriptor selectedItem)
        {
            int index = selectedItem == null ? 0 :
                FindClientDiff.IndexByDescriptor(mDiffTreeView.DiffTree.Tree, selectedItem);

            DataGridOperations.SelectRow(mDiffTreeView.DiffTree.Tree, Math.Max(index, 0));
        }

        /// <summary>
        /// A changeset is diffed against its parent changeset, and a branch through
        /// CalculateBranchDiffs; any other object leaves the list empty. Every FileDifference is
        /// wrapped with one mount point at the root "/" of repSpec.
        /// </summary>
        static List<ClientDiff> CalculateDiffs(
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

            List<ClientDiff> result = new List<ClientDiff>();
            foreach (FileDifference difference in differences)
                result.Add(new ClientDiff(mount, difference));
            return result;
        }

        /// <summary>
        /// Branch differences span from the branch base to the branch's head changeset. In the
        /// pending to integrate mode, the parent's head is diffed against the branch head instead,
        /// keeping only paths the branch itself changed. Example: the branch changed a.c and b.c,
        /// and parent-to-head lists a.c and c.c; the result is a.c alone.
        /// </summary>
        static List<FileDifference> CalculateBranchDiffs(
            RepositorySpec repSpec, BranchInfo branch, bool bPendingToIntegrate)
        {
            List<FileDifference> branchDiffs = RepositoryDifferences.Calculate(
                repSpec, RepositoryDifferences.GetBranchBase(repSpec, branch), branch.Changeset, false);

            // A negative ParentId means no parent branch, so the full branch differences are
            // returned even in the pending mode.
            if (!bPendingToIntegrate || branch.ParentId < 0)
                return branchDiffs;

            BranchInfo parent = Plastic.API.GetBranchInfo(
                Plastic.API.GetRepositoryInfo(repSpec), branch.ParentId);

            // Paths are matched by exact, case-sensitive string equality, the default for a
            // HashSet of strings.
            HashSet<string> branchPaths = new HashSet<string>();
            foreach (FileDifference difference in branchDiffs)
                branchPaths.Add(difference.Path);

            return RepositoryDifferences.Calculate(repSpec, parent.Changeset, branch.Changeset, false)
                .FindAll(difference => branchPaths.Contains(difference.Path));
        }

        /// <summary>
        /// Incremented by every two-argument FillData; only the run holding the latest value may
        /// update the UI.
        /// </summary>
        int mRequest;
        /// <summary>
        /// Last repository and object filled, kept so OnDiffModeChanged can refill them.
        /// </summary>
        RepositorySpec mRepSpec;
        RepObjectInfo mRepObject;
        SemanticDiffInfo mSemanticDiffInfo;
        DiffModeSelector mDiffModeSelector;
        Action mAfterFillDiffs;

        /// <summary>
        /// Starts empty, so ShownDiffsSet is never null before the first fill.
        /// </summary>
        List<DiffViewEntry> mShownDiffsSet = new List<DiffViewEntry>();

        readonly IProgressControls mProgressControls;
        readonly DiffTreeView mDiffTreeView;
        readonly DiffViewer mDiffViewer;
        readonly Button mFindInFilesButton;
        readonly FilterEntry mFilterEntry;
    }
}
