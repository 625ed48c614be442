// Stands in for the UI framework's operations on a grid's rows by index: the node a row shows,
// and selecting a row.
using System.Collections.Generic;

using Avalonia.Controls;

namespace AppUiFramework.DataGrid
{
    public static class DataGridOperations
    {
        public static T GetNodeAtRow<T>(TreeDataGrid grid, int row)
        {
            if (row < 0 || row >= grid.Rows.Count)
                return default(T);

            return (T)grid.Rows[row].Model;
        }

        public static List<T> GetSelectedNodes<T>(TreeDataGrid grid)
        {
            List<T> result = new List<T>();

            if (grid.RowSelection == null)
                return result;

            foreach (object item in grid.RowSelection.SelectedItems)
                result.Add((T)item);

            return result;
        }

        // -1 with no selection
        public static int GetFirstSelectedRow(TreeDataGrid grid)
        {
            if (grid.RowSelection == null || grid.RowSelection.SelectedIndexes.Count == 0)
                return -1;

            return grid.Rows.ModelIndexToRowIndex(grid.RowSelection.SelectedIndexes[0]);
        }

        public static bool SelectRow(TreeDataGrid grid, int row)
        {
            if (row < 0 || row >= grid.Rows.Count)
                return false;

            grid.RowSelection.Clear();
            grid.RowSelection.Select(grid.Rows.RowIndexToModelIndex(row));
            return true;
        }

        public static bool SelectRow(ListBox list, int row)
        {
            if (row < 0 || row >= list.ItemCount)
                return false;

            list.SelectedIndex = row;
            return true;
        }
    }
}
