/*
 * Keeps the diff entry currently chosen in a code review's diff tree and links that tree to the
 * diff viewer. Tree selection changes, direct ShowDiff calls and navigation requests all update
 * the same stored entry. Navigation code reads that entry back through IDiffViewLogic.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using AppUiFramework.DataGrid;

using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Navigate;
using PlasticGui.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    internal class DiffViewLogic : IDiffViewLogic
    {
        public DiffViewLogic(DiffTreeView diffTreeView, DiffViewer diffViewer)
        {
            mDiffTreeView = diffTreeView;
            mDiffViewer = diffViewer;
        }

        internal void OnDelayedSelectionDidChange()
        {
            IList<ClientDiffInfo> selectedDiffs = mDiffTreeView.GetSelectedDiffs();
            // With no selection the stored entry keeps its previous value. With several diffs
            // selected, only the first one counts.
            if (selectedDiffs != null && selectedDiffs.Count > 0)
            {
                SetSelectedDiffViewEntry(
                    mDiffViewer.GetCachedDiffViewEntry(
                        selectedDiffs[0].DiffWithMount.Mount.Mount,
                        selectedDiffs[0].DiffWithMount.Difference));
            }

            // Runs for every selection change, including an empty one, after the stored entry has
            // been updated.
            DiffWindowOperations.OnDelayedSelectionDidChange(mDiffTreeView, mDiffViewer, null);
        }

        internal void ShowDiff(DiffViewEntry entry)
        {
            mDiffViewer.ShowDiff(entry);

            SetSelectedDiffViewEntry(entry);
        }

        internal void SelectDiffViewEntry(DiffViewEntry entry)
        {
            // Finds the tree row whose item matches the entry's descriptor. The entry is stored
            // before the row is selected.
            int selectedDiffIndex = FindClientDiff.IndexByDescriptor(
                mDiffTreeView.DiffTree.Tree,
                DiffViewEntryUtils.GetItemDescriptorFromEntry(entry));

            SetSelectedDiffViewEntry(entry);
            DataGridOperations.SelectRow(mDiffTreeView.DiffTree.Tree, selectedDiffIndex);
        }

        void IDiffViewLogic.SelectDiffViewEntry(DiffViewEntry entry)
        {
            SelectDiffViewEntry(entry);
        }

        DiffViewEntry IDiffViewLogic.GetSelectedDiffViewEntry()
        {
            return mSelectedDiffViewEntry;
        }

        void IDiffViewLogic.CleanFilter()
        {
        }

        void SetSelectedDiffViewEntry(DiffViewEntry entry)
        {
            mSelectedDiffViewEntry = entry;
        }

        readonly DiffTreeView mDiffTreeView;
        readonly DiffViewer mDiffViewer;
        DiffViewEntry mSelectedDiffViewEntry;
    }
}
