/*
 * Implements IDiffViewLogic over a diff tree and a diff viewer, and keeps the last selected
 * DiffViewEntry in one field. A delayed selection change resolves the first selected tree diff to
 * the viewer's cached entry. ShowDiff and SelectDiffViewEntry set the field directly.
 * GetSelectedDiffViewEntry returns whatever was stored last.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.Diff;

using PlasticGui.Diff;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Navigate;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    internal class DiffViewLogic : IDiffViewLogic
    {
        public DiffViewLogic(
            DiffTreeView diffTreeView,
            DiffViewer diffViewer)
        {
            mDiffTreeView = diffTreeView;
            mDiffViewer = diffViewer;
        }

        /// <summary>
        /// Only the first selected diff is used. When the selection is null or empty, the
        /// previously stored entry is kept.
        /// </summary>
        internal void OnDelayedSelectionDidChange()
        {
            IList<PlasticGui.WorkspaceWindow.Diff.ClientDiffInfo> clientDiffs = 
                mDiffTreeView.GetSelectedDiffs();

            if (clientDiffs != null && clientDiffs.Count > 0)
            {
                SetSelectedDiffViewEntry(mDiffViewer.GetCachedDiffViewEntry(
                    clientDiffs[0].DiffWithMount.Mount.Mount,
                    clientDiffs[0].DiffWithMount.Difference));
            }

            // The shared selection handling runs even when nothing is selected.
            DiffWindowOperations.OnDelayedSelectionDidChange(
                mDiffTreeView, mDiffViewer, null);
        }

        internal void ShowDiff(
            DiffViewEntry entry)
        {
            // The viewer shows the entry first, and only then is it recorded as selected.
            mDiffViewer.ShowDiffFromDiffViewEntry(entry);

            SetSelectedDiffViewEntry(entry);
        }

        internal void SelectDiffViewEntry(
            DiffViewEntry entry)
        {
            // Finds the row for the entry's item descriptor in the tree grid, then selects that
            // row.
            int itemIndex = FindClientDiff.IndexByDescriptor(
                mDiffTreeView.DiffTree.Tree,
                DiffViewEntryUtils.GetItemDescriptorFromEntry(entry));

            // The entry is stored before SelectRow runs, whatever the row lookup finds.
            SetSelectedDiffViewEntry(entry);

            AppUiFramework.DataGrid.DataGridOperations.SelectRow(
                mDiffTreeView.DiffTree.Tree, itemIndex);
        }

        Codice.CM.Common.DiffViewEntry IDiffViewLogic.GetSelectedDiffViewEntry()
        {
            return mSelectedDiffViewEntry;
        }

        /// <summary>
        /// Does nothing in this view.
        /// </summary>
        void IDiffViewLogic.CleanFilter()
        {
        }

        void IDiffViewLogic.SelectDiffViewEntry(DiffViewEntry entry)
        {
            SelectDiffViewEntry(entry);
        }

        void SetSelectedDiffViewEntry(
            DiffViewEntry entry)
        {
            mSelectedDiffViewEntry = entry;
        }

        /// <summary>
        /// Null until a selection, a ShowDiff or a SelectDiffViewEntry sets it.
        /// </summary>
        DiffViewEntry mSelectedDiffViewEntry;

        readonly DiffTreeView mDiffTreeView;
        readonly DiffViewer mDiffViewer;
    }
}
