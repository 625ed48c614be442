// Stands in for the UI framework's table: a TreeDataGrid of rows of one type, with the cells
// drawn by the caller's function, sortable columns, a text filter and multiple selection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;

using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;

namespace AppUiFramework.DataGrid.Table
{
    public class PlasticTable<T> : PlasticGui.IPlasticTable<T>, PlasticGui.IFilterableTable, IDisposable
        where T : class
    {
        public TreeDataGrid Table { get { return mTable; } }

        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell> cellRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> equalityComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            int columnIndexToSearch,
            string sortColumnName,
            bool isMultiSelect,
            string tableName,
            Thickness borderThickness)
            : this(columns, cellRenderFunction, searchValueFunction, equalityComparer,
                   columnComparers, filterFunction, columnIndexToSearch, sortColumnName,
                   isMultiSelect, tableName, borderThickness, null)
        {
        }

        /// <summary>
        /// A column may show several cells side by side.
        /// </summary>
        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell[]> cellsRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> equalityComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            int sortColumnIndex,
            string sortColumnName,
            bool reverseSortOrder,
            string tableName,
            Thickness borderThickness,
            Action<IEnumerable<T>> updateContent)
            : this(columns, (Func<string, T, PlasticTableCell>)null, searchValueFunction,
                   equalityComparer, columnComparers, filterFunction, sortColumnIndex,
                   sortColumnName, reverseSortOrder, tableName, borderThickness, updateContent,
                   cellsRenderFunction)
        {
        }

        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell> cellRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> equalityComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            int columnIndexToSearch,
            string sortColumnName,
            bool isMultiSelect,
            string tableName,
            Thickness borderThickness,
            Action<IEnumerable<T>> updateContent,
            Func<string, T, PlasticTableCell[]> cellsRenderFunction = null)
        {
            mCellsRenderFunction = cellsRenderFunction;
            mColumns = columns;
            mCellRenderFunction = cellRenderFunction;
            mSearchValueFunction = searchValueFunction;
            mEqualityComparer = equalityComparer ?? EqualityComparer<T>.Default;
            mColumnComparers = columnComparers ?? new Dictionary<string, IComparer<T>>();
            mFilterFunction = filterFunction;
            mUpdateContent = updateContent;

            mSource = new FlatTreeDataGridSource<T>(mRows);
            foreach (PlasticTableColumn column in columns)
                mSource.Columns.Add(BuildColumn(column));

            mSource.RowSelection.SingleSelect = false;

            mTable = new TreeDataGrid();
            mTable.Name = tableName;
            mTable.Source = mSource;
            mTable.BorderThickness = borderThickness;
            mTable.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Border);

            // The rows start ordered by the searched column; the query views, which select
            // several rows, list it in reverse (newest first).
            SortBy(sortColumnName, columnIndexToSearch, isMultiSelect);
        }

        /// <summary>
        /// Replaces the rows with the entries that pass the filter text (all of them when it is
        /// empty), keeps the current order and selects the given rows.
        /// </summary>
        public void FillEntriesAndSelectRows(IList<T> entries, IList<T> rowsToSelect, string filterText)
        {
            mAllEntries = entries;
            mUnfilteredCount = entries.Count;

            IList<T> shown = string.IsNullOrEmpty(filterText) ?
                entries : Filter(entries, filterText);

            if (mSortComparer != null)
                shown = shown.OrderBy(entry => entry, mSortComparer).ToList();

            mSource.RowSelection.Clear();
            mRows.Clear();
            foreach (T entry in shown)
                mRows.Add(entry);

            SelectRows(rowsToSelect);

            mUpdateContent?.Invoke(mRows);
        }

        /// <summary>
        /// Filters the rows of the last fill again, keeping the selected ones selected.
        /// </summary>
        public void ApplyFilter(PlasticGui.Filter filter)
        {
            if (mAllEntries == null)
                return;

            FillEntriesAndSelectRows(mAllEntries, GetSelectedRows(), filter.FilterString);
        }

        public T GetSelectedRow()
        {
            return mSource.RowSelection.SelectedItem;
        }

        public List<T> GetSelectedRows()
        {
            return mSource.RowSelection.SelectedItems.ToList();
        }

        public int GetSelectedRowsCount()
        {
            return mSource.RowSelection.SelectedIndexes.Count;
        }

        public bool HasSelectedRows()
        {
            return GetSelectedRowsCount() > 0;
        }

        public int GetUnfilteredCount()
        {
            return mUnfilteredCount;
        }

        public void SelectAll()
        {
            mSource.RowSelection.BeginBatchUpdate();
            for (int i = 0; i < mSource.Rows.Count; i++)
                mSource.RowSelection.Select(mSource.Rows.RowIndexToModelIndex(i));
            mSource.RowSelection.EndBatchUpdate();
        }

        public void Dispose()
        {
            mSource.Dispose();
        }

        IList<T> Filter(IList<T> entries, string filterText)
        {
            if (mFilterFunction != null)
                return mFilterFunction(filterText, entries);

            return entries.Where(entry =>
            {
                string value = mSearchValueFunction?.Invoke(entry);
                return value != null && value.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
            }).ToList();
        }

        void SelectRows(IList<T> rowsToSelect)
        {
            if (rowsToSelect == null)
                return;

            mSource.RowSelection.BeginBatchUpdate();
            foreach (T row in rowsToSelect)
            {
                int index = IndexOf(row);
                if (index >= 0)
                    mSource.RowSelection.Select(new IndexPath(index));
            }
            mSource.RowSelection.EndBatchUpdate();
        }

        int IndexOf(T row)
        {
            for (int i = 0; i < mRows.Count; i++)
            {
                if (mEqualityComparer.Equals(mRows[i], row))
                    return i;
            }

            return -1;
        }

        void SortBy(string columnName, int columnIndex, bool descending)
        {
            IComparer<T> comparer;
            if (columnName == null || !mColumnComparers.TryGetValue(columnName, out comparer))
            {
                if (columnIndex < 0 || columnIndex >= mColumns.Length ||
                    !mColumnComparers.TryGetValue(mColumns[columnIndex].Name, out comparer))
                    return;
            }

            mSortComparer = descending ?
                Comparer<T>.Create((x, y) => comparer.Compare(y, x)) : comparer;
        }

        IColumn<T> BuildColumn(PlasticTableColumn column)
        {
            IComparer<T> comparer;
            mColumnComparers.TryGetValue(column.Name, out comparer);

            TemplateColumnOptions<T> options = new TemplateColumnOptions<T>();
            if (comparer != null)
            {
                options.CompareAscending = (x, y) => comparer.Compare(x, y);
                options.CompareDescending = (x, y) => comparer.Compare(y, x);
            }

            GridLength width = column.Has(PlasticTableColumn.Render.Autoexpanded) || column.Width <= 0 ?
                new GridLength(1, GridUnitType.Star) : new GridLength(column.Width, GridUnitType.Pixel);

            return new TemplateColumn<T>(
                column.HeaderContent ?? column.Name,
                new FuncDataTemplate<T>((row, nameScope) => row == null ? null : BuildCell(column.Name, row)),
                null,
                width,
                options);
        }

        Control BuildCell(string columnName, T row)
        {
            if (mCellsRenderFunction == null)
                return PlasticTableCellBuilder.Build(mCellRenderFunction(columnName, row), null, row);

            StackPanel result = new StackPanel();
            result.Orientation = Avalonia.Layout.Orientation.Horizontal;

            foreach (PlasticTableCell cell in mCellsRenderFunction(columnName, row))
                result.Children.Add(PlasticTableCellBuilder.Build(cell, null, row));

            return result;
        }

        readonly Func<string, T, PlasticTableCell[]> mCellsRenderFunction;
        readonly PlasticTableColumn[] mColumns;
        readonly Func<string, T, PlasticTableCell> mCellRenderFunction;
        readonly Func<T, string> mSearchValueFunction;
        readonly IEqualityComparer<T> mEqualityComparer;
        readonly Dictionary<string, IComparer<T>> mColumnComparers;
        readonly Func<string, IList<T>, IList<T>> mFilterFunction;
        readonly Action<IEnumerable<T>> mUpdateContent;

        readonly ObservableCollection<T> mRows = new ObservableCollection<T>();
        readonly FlatTreeDataGridSource<T> mSource;
        readonly TreeDataGrid mTable;

        IComparer<T> mSortComparer;
        IList<T> mAllEntries;
        int mUnfilteredCount;
    }
}
