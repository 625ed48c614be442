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
using PlasticGui;
using PlasticGui.Diff;
using PlasticAvalonia.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Fills a diff panel's list with the differences of what it reviews, keeps the entries shown
    /// for the find in files, and enables the find in files button once there are some.
    /// </summary>
    internal class DifferencesLogic
    {
        internal IEnumerable ShownDiffsSet { get { return mShownDiffsSet; } }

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
        /// Computes the object's differences in the background and shows them, selecting the
        /// given item (the first one when none is given).
        /// </summary>
        internal void FillData(
            RepositorySpec repSpec,
            RepObjectInfo repObject,
            DiffViewEntryDescriptor selectedItem,
            IGetDifferences getDifferences)
        {
            List<ClientDiff> diffs = null;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.ComputingDiff));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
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

                    FillDiffs(repSpec, repObject, diffs, new BranchResolver(), false,
                        () => SelectItem(selectedItem));
                });
        }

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
            mFindInFilesButton.IsEnabled = diffs.Count > 0;

            if (!string.IsNullOrEmpty(mFilterEntry.Text))
                mDiffTreeView.DiffTree.ApplyFilter(new Filter(mFilterEntry.Text));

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

        void SelectItem(DiffViewEntryDescriptor selectedItem)
        {
            int index = selectedItem == null ? 0 :
                FindClientDiff.IndexByDescriptor(mDiffTreeView.DiffTree.Tree, selectedItem);

            DataGridOperations.SelectRow(mDiffTreeView.DiffTree.Tree, Math.Max(index, 0));
        }

        List<DiffViewEntry> mShownDiffsSet = new List<DiffViewEntry>();

        readonly IProgressControls mProgressControls;
        readonly DiffTreeView mDiffTreeView;
        readonly DiffViewer mDiffViewer;
        readonly Button mFindInFilesButton;
        readonly FilterEntry mFilterEntry;
    }
}
