// Stands in for the UI framework's operations on a grid's rows by index: the node a row shows,
// and selecting a row.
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
