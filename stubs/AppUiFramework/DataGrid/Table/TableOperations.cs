// Stands in for the UI framework's selection of a table's rows by their items after a refill: the
// rows of the given items, else the row at the index the selection had, else none.
using System.Collections.Generic;

using Avalonia.Controls;

namespace AppUiFramework.DataGrid.Table
{
    public static class TableOperations
    {
        public static void SetSelectedRows<T>(TreeDataGrid grid, List<T> itemsToSelect, int previousSelectedRow)
        {
            grid.RowSelection.Clear();

            bool bSelected = false;

            for (int row = 0; row < grid.Rows.Count; row++)
            {
                if (itemsToSelect == null || !itemsToSelect.Contains((T)grid.Rows[row].Model))
                    continue;

                grid.RowSelection.Select(grid.Rows.RowIndexToModelIndex(row));
                bSelected = true;
            }

            if (bSelected || previousSelectedRow < 0 || grid.Rows.Count == 0)
                return;

            DataGridOperations.SelectRow(grid, System.Math.Min(previousSelectedRow, grid.Rows.Count - 1));
        }
    }
}
