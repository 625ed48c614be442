/*
 * Answers code review navigation's questions about the diff tree: whether a revision or item is
 * present, which entry is selected, and which diff entry belongs to a descriptor. It also selects
 * a row for navigation without raising the tree's selection event. Entries come from the viewer's
 * cache, keyed by the mount and the difference of the tree item.
 */
using Codice.CM.Common;

using AppUiFramework.DataGrid;

using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Navigate;

using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    internal class ItemsTreeLogic : IItemsTree
    {
        public ItemsTreeLogic(
            DiffTreeView diffTreeView,
            DiffViewer diffViewer)
        {
            mDiffTreeView = diffTreeView;
            mDiffViewer = diffViewer;
        }

        bool IItemsTree.RevisionExists(
            RepId repId,
            long revisionId)
        {
            return FindClientDiff.ByRevision(
                       mDiffTreeView.DiffTree.Tree,
                       repId,
                       revisionId) != null;
        }

        bool IItemsTree.ItemExists(
            DiffViewEntryDescriptor descriptor)
        {
            return FindClientDiff.ByDescriptor(
                       mDiffTreeView.DiffTree.Tree,
                       descriptor) != null;
        }

        bool IItemsTree.SelectVisibleItemWithoutFiringSelectionEvent(
            DiffViewEntryDescriptor itemToSelect)
        {
            // A null descriptor means there is nothing to select, and it counts as success.
            if (itemToSelect == null)
                return true;

            int index = FindClientDiff.IndexByDescriptor(
                            mDiffTreeView.DiffTree.Tree, itemToSelect);

            try
            {
                // Silences the selection event so that choosing the row in code does not start the
                // normal selection handling. The finally block turns the event back on even if
                // selecting throws.
                mDiffTreeView.DisableSelectionEvent();

                bool result = DataGridOperations.SelectRow(
                                  mDiffTreeView.DiffTree.Tree, index);

                // An item is marked as viewed only when its row was actually selected. The result
                // is returned so the caller knows whether the selection took place.
                if (result)
                {
                    mDiffTreeView.MarkDiffSelectionAsViewed();
                }

                return result;
            }
            finally
            {
                mDiffTreeView.EnableSelectionEvent();
            }
        }

        DiffViewEntry IItemsTree.GetCurrentDiffEntry()
        {
            return SelectedDiffViewEntry.GetSingle(mDiffTreeView, mDiffViewer);
        }

        DiffViewEntry IItemsTree.GetDiffEntryFromDescriptor(DiffViewEntryDescriptor descriptor)
        {
            ClientDiffInfo info = FindClientDiff.ByDescriptor(
                mDiffTreeView.DiffTree.Tree, descriptor) as ClientDiffInfo;

            // Null when no item matches the descriptor or the match is not a ClientDiffInfo.
            if (info == null)
                return null;

            return mDiffViewer.GetCachedDiffViewEntry(info.DiffWithMount.Mount.Mount,
                info.DiffWithMount.Difference);
        }

        DiffTreeView mDiffTreeView;
        DiffViewer mDiffViewer;
    }
}
