/*
 * Implements IItemsTree by looking up client diffs in the diff tree's grid and turning them into
 * the viewer's cached DiffViewEntry objects. The existence checks only test whether the finder
 * returns non-null. Selecting an item turns off the tree's selection event around the row
 * selection and marks the row viewed when the selection succeeds. The current entry comes from
 * SelectedDiffViewEntry.GetSingle, so it is the first selected diff or null.
 */
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.Diff;

using Codice.CM.Common;
using PlasticGui.Diff;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Navigate;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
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
                mDiffTreeView.DiffTree.Tree, repId, revisionId) != null;
        }

        bool IItemsTree.ItemExists(DiffViewEntryDescriptor descriptor)
        {
            return FindClientDiff.ByDescriptor(
                mDiffTreeView.DiffTree.Tree, descriptor) != null;
        }

        bool IItemsTree.SelectVisibleItemWithoutFiringSelectionEvent(
            DiffViewEntryDescriptor itemToSelect)
        {
            // A null descriptor counts as success and selects nothing.
            if (itemToSelect == null)
                return true;

            int index = FindClientDiff.IndexByDescriptor(
                mDiffTreeView.DiffTree.Tree, itemToSelect);

            // The try/finally turns the selection event back on even if selecting or marking
            // throws, so the tree never stays silenced.
            try
            {
                mDiffTreeView.DisableSelectionEvent();

                bool selected = AppUiFramework.DataGrid.DataGridOperations.SelectRow(
                    mDiffTreeView.DiffTree.Tree, index);

                // Only a row that was actually selected is marked as viewed.
                if(selected)
                    mDiffTreeView.MarkDiffSelectionAsViewed();

                return selected;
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

        DiffViewEntry IItemsTree.GetDiffEntryFromDescriptor(
            DiffViewEntryDescriptor descriptor)
        {
            // The as cast gives null when the found object is not a ClientDiffInfo, and that is
            // handled the same way as not found.
            PlasticGui.WorkspaceWindow.Diff.ClientDiffInfo clientDiff =
                FindClientDiff.ByDescriptor(
                    mDiffTreeView.DiffTree.Tree, descriptor)
                as PlasticGui.WorkspaceWindow.Diff.ClientDiffInfo;

            if (clientDiff == null)
                return null;

            return mDiffViewer.GetCachedDiffViewEntry(
                clientDiff.DiffWithMount.Mount.Mount,
                clientDiff.DiffWithMount.Difference);
        }

        readonly DiffTreeView mDiffTreeView;
        readonly DiffViewer mDiffViewer;
    }
}
