/*
 * Updates cells of the rows a TreeDataGrid currently has realized, in place and without rebuilding
 * the tree. Each public method walks the realized row elements and looks up cells at fixed column
 * indexes. It resolves the row's ExpandedTreeNode and rewrites the item icon, the status icon and
 * text, or the branch text. Icons and status are recomputed from the node together with the lock
 * status cache and workspace info the caller passes in. The cache must therefore already hold the
 * new lock data when these methods are called.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Items;

using AppUiFramework.DataGrid;
using static AppUiFramework.DataGrid.CellPanels.PlasticTableCellBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items
{
    internal static class RedrawColumnInRealizedRows
    {
        /// <summary>
        /// Recomputes only the item column icon (column 0) for each realized row that has a cell
        /// there.
        /// </summary>
        internal static void ForItemIcon(
            TreeDataGrid tree,
            LockStatusCache lockStatusCache,
            WorkspaceInfo wkInfo)
        {
            // Without a rows presenter there are no realized rows to walk, so the call does
            // nothing.
            if (tree.RowsPresenter == null)
                return;

            int colIndex = 0;

            foreach (Control c in tree.RowsPresenter.GetRealizedElements())
            {
                if (c == null)
                    continue;

                // Realized elements are cast to TreeDataGridRow; its RowIndex is the model row
                // used both to find the cell and to fetch the node.
                int rowIndex = ((TreeDataGridRow)c).RowIndex;

                Control cell = tree.TryGetCell(colIndex, rowIndex);

                // A null cell means there is nothing to redraw for this row, so the node lookup is
                // skipped too.
                if (cell is null)
                {
                    continue;
                }

                ExpandedTreeNode node = (ExpandedTreeNode)DataGridOperations.
                    GetNodeAtRow<IPlasticTreeNode>(tree, rowIndex);

                UpdateItemColumnImage(wkInfo, lockStatusCache, cell, node);
            }
        }

        /// <summary>
        /// Same walk as ForItemIcon, but it also refreshes the status column (index 1). A row is
        /// skipped only when both cells are missing, and each cell that exists is updated on its
        /// own.
        /// </summary>
        internal static void ForItemsAndStatus(
            TreeDataGrid tree,
            LockStatusCache lockStatusCache,
            WorkspaceInfo wkInfo)
        {
            if (tree.RowsPresenter == null)
                return;

            int itemColIndex = 0;
            int statusColIndex = 1;

            foreach (Control c in tree.RowsPresenter.GetRealizedElements())
            {
                if (c == null)
                    continue;

                int rowIndex = ((TreeDataGridRow)c).RowIndex;

                Control itemCell = tree.TryGetCell(itemColIndex, rowIndex);
                Control statusCell = tree.TryGetCell(statusColIndex, rowIndex);

                if (itemCell is null && statusCell is null)
                {
                    continue;
                }

                ExpandedTreeNode node = (ExpandedTreeNode)DataGridOperations.
                    GetNodeAtRow<IPlasticTreeNode>(tree, rowIndex);

                if (itemCell != null)
                    UpdateItemColumnImage(wkInfo, lockStatusCache, itemCell, node);

                if (statusCell != null)
                    UpdateStatusColumn(wkInfo, lockStatusCache, statusCell, node);
            }
        }

        internal static void ForBranch(TreeDataGrid tree)
        {
            if (tree.RowsPresenter == null)
                return;

            // The branch name is read from column 7 of this grid; the index must follow any change
            // in column order.
            int colIndex = 7;

            foreach (Control c in tree.RowsPresenter.GetRealizedElements())
            {
                if (c == null)
                    continue;

                int rowIndex = ((TreeDataGridRow)c).RowIndex;

                Control cell = tree.TryGetCell(colIndex, rowIndex);

                if (cell is null)
                {
                    continue;
                }

                ExpandedTreeNode node = (ExpandedTreeNode)DataGridOperations.
                    GetNodeAtRow<IPlasticTreeNode>(tree, rowIndex);

                UpdateBranchColumnText(cell, node);
            }
        }

        /// <summary>
        /// Looks up the cell's Image and sets both source and height from ItemsTreeDefinition,
        /// because the height also depends on the lock status cache.
        /// </summary>
        static void UpdateItemColumnImage(
            WorkspaceInfo wkInfo,
            LockStatusCache lockStatusCache,
            Control cell,
            ExpandedTreeNode node)
        {
            Image itemImage = cell.FindDescendantOfType<Image>();

            itemImage.Source = ItemsTreeDefinition.GetNodeIcon(
                wkInfo, lockStatusCache, node);
            itemImage.Height = ItemsTreeDefinition.GetNodeIconHeight(
                node, lockStatusCache);
        }

        static void UpdateStatusColumn(
            WorkspaceInfo wkInfo,
            LockStatusCache lockStatusCache,
            Control cell,
            ExpandedTreeNode node)
        {
            IImage nodeIcon = ItemsTreeDefinition.GetStatusIcon(node);

            Image itemImage = cell.FindDescendantOfType<Image>();

            itemImage.Source = nodeIcon;
            // The Image is hidden when the node has no status icon, so a null source takes no
            // visible space.
            itemImage.IsVisible = nodeIcon != null;

            ICellPanelWithText iCellPanelWithText = cell.FindDescendantOfType<ICellPanelWithText>();

            // A status cell without a text panel keeps only its icon update.
            if (iCellPanelWithText == null)
                return;

            iCellPanelWithText.SetText(ExpandedTreeNode.GetStatus(wkInfo, node, lockStatusCache));
        }

        static void UpdateBranchColumnText(
            Control branchCell, ExpandedTreeNode node)
        {
            ICellPanelWithText branchCellPanel =
                branchCell.FindDescendantOfType<ICellPanelWithText>();

            if (branchCellPanel == null)
                return;

            // The branch text is derived from the node alone and needs no cache or workspace info.
            branchCellPanel.SetText(ExpandedTree.GetBranchName(node));
        }
    }
}
