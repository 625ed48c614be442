/*
 * Shows merge requests in a multi-select TreeDataGrid with one column and no headers, where each
 * row is drawn by a MergeRequestPanel. Fill stores the full set, sorted by newest activity, in
 * mReviews. ApplyFilter then narrows what the grid source shows without changing mReviews, and
 * passes the visible items to the after-items-changed callback. A row is either an
 * ExtendedRepObjectInfo wrapper or a bare ReviewInfo; the selection helpers unwrap it and fall
 * back to the shared repository spec. The CellPrepared and CellClearing handlers refresh or
 * dispose panels as the grid realizes and recycles rows, and Dispose unhooks those handlers.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.DataGrid.Table;
using AppUiFramework.DataGrid;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;
using static PlasticGui.WorkspaceWindow.QueryViews.ViewQueryResult;
using MergeRequestPanel =
    PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests.MergeRequestPanel.MergeRequestPanel;
using Avalonia.VisualTree;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests
{
    internal class MergeRequestsList : IFilterableTable, FillMergeRequestsView.IMergeRequestsList
    {
        /// <summary>
        /// The unfiltered, sorted list. It stays null until the first Fill, so until then
        /// ApplyFilter does nothing and GetUnfilteredCount returns 0.
        /// </summary>
        IList<object> mReviews;
        readonly FlatTreeDataGridSource<object> mSource;
        readonly TreeDataGrid mList;

        readonly IGetRepositorySpec mGetRepositorySpec;
        readonly Action<IEnumerable<object>> mAfterItemsChangedAction;
        
        /// <summary>
        /// The grid's cell events are hooked through this catcher in BuildComponents, and Dispose
        /// must unset them with the same handler methods.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal TreeDataGrid TreeDataGrid
        {
            get { return mList; }
        }

        /// <summary>
        /// Builds an empty grid; rows appear only after Fill.
        /// </summary>
        internal MergeRequestsList(
            IGetRepositorySpec getRepositorySpec,
            Func<BranchInfo> getWorkingBranch,
            Action<IEnumerable<object>> afterItemsChangedAction)
        {
            mGetRepositorySpec = getRepositorySpec;
            mAfterItemsChangedAction = afterItemsChangedAction;

            BuildComponents(
                getRepositorySpec,
                getWorkingBranch,
                out mList,
                out mSource);
        }
         
        internal int GetSelectedRowsCount()
        {
            return mList.RowSelection.Count;
        }

        internal int GetUnfilteredCount()
        {
            return mReviews?.Count ?? 0;
        }

        /// <summary>
        /// Builds the repository list for the whole selection and returns the first entry in
        /// RowSelection.SelectedItems order.
        /// </summary>
        internal RepositorySpec GetSelectedRepository()
        {
            if (GetSelectedRowsCount() == 0)
                return null;

            return GetSelectedRepositories()[0];
        }

        /// <summary>
        /// Uses the same first-item rule as GetSelectedRepository, so both return the same row.
        /// </summary>
        internal ReviewInfo GetSelectedReview()
        {
            if (GetSelectedRowsCount() == 0)
                return null;

            return GetSelectedReviews()[0];
        }

        /// <summary>
        /// Reaches only panels the grid has realized on screen, so rows created later are not
        /// touched by this call.
        /// </summary>
        internal void RedrawRealizedRows(BranchInfo workingBranch)
        {            
            ForEachRealizedPanel((panel, node) => panel.UpdateWorkingBranchReviewStyle(node, workingBranch));
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetCellPreparedEvent(mList, List_CellPrepared);
            mEventExceptionsCatcher.UnsetCellClearingEvent(mList, List_CellClearing);
        }

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            if (mReviews == null)
                return;

            // A null or empty filter shows the full sorted list and reports it to the callback.
            if (filter == null || filter.IsEmpty)
            {
                mSource.Items = mReviews;

                mAfterItemsChangedAction(mReviews);
                return;
            }

            // Walks mReviews in order, so the filtered rows stay sorted by last activity.
            List<object> items = new List<object>();

            foreach (var review in mReviews)
            {
                if (!IsFilterMatch(filter, review))
                    continue;

                items.Add(review);
            }
            mSource.Items = items;

            mAfterItemsChangedAction(items);
        }

        /// <summary>
        /// Order matters: the selection is captured before the items are replaced, because
        /// replacing them clears the grid selection, and it is restored after the filter narrows
        /// the rows, which replaces them again.
        /// </summary>
        void FillMergeRequestsView.IMergeRequestsList.Fill(
            IList<object> reviews, List<object> reviewsToSelect, Filter filter)
        {
            // Sorts into a copy, so the caller's list is left unchanged.
            mReviews = SortByLastActivityDescending(reviews);

            // If the caller names no rows to select, the rows selected now are kept, which
            // preserves the selection across a refresh.
            if (reviewsToSelect == null || reviewsToSelect.Count == 0)
                reviewsToSelect = DataGridOperations.GetSelectedNodes<object>(mList);

            // The first selected row index is captured before the items change and is passed on
            // together with the nodes to reselect.
            int selectedIndex = DataGridOperations.GetFirstSelectedRow(mList);

            mSource.Items = mReviews;

            // The callback first gets the full list, and ApplyFilter then calls it again with the
            // filtered items, so one Fill can report twice.
            mAfterItemsChangedAction?.Invoke(mReviews);

            ((IFilterableTable)this).ApplyFilter(filter);

            TableOperations.SetSelectedRows<object>(mList, reviewsToSelect, selectedIndex);
        }

        List<RepositorySpec> GetSelectedRepositories()
        {
            List<RepositorySpec> result = new List<RepositorySpec>();

            foreach (object item in mList.RowSelection.SelectedItems)
            {
                // A wrapped row carries its own repository, and a bare row gets the shared spec
                // from mGetRepositorySpec.
                ExtendedRepObjectInfo extendedRepObjectInfo = item as ExtendedRepObjectInfo;

                if (extendedRepObjectInfo is ExtendedRepObjectInfo converted)
                {
                    result.Add(converted.RepSpec);
                    continue;
                }

                result.Add(mGetRepositorySpec.Get());
            }
            return result;
        }

        List<ReviewInfo> GetSelectedReviews()
        {
            List<ReviewInfo> result = new List<ReviewInfo>();

            foreach (object item in mList.RowSelection.SelectedItems)
            {
                var extendedRepObjectInfo = item as ExtendedRepObjectInfo;

                if (extendedRepObjectInfo is ExtendedRepObjectInfo converted)
                {
                    result.Add((ReviewInfo)converted.RepObjectInfo);
                    continue;
                }

                // A bare row is cast directly, and anything that is not a ReviewInfo throws.
                result.Add((ReviewInfo)item);
            }

            return result;
        }

        bool IsFilterMatch(Filter filter, object review)
        {
            if (filter == null || filter.IsEmpty)
                return true;

            // These localized titles are the columns searched. Their text comes from
            // QueryViewTableDefinition.GetColumnText, not from the rendered panel.
            List<string> columnNames = new List<string>() {
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleName),
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleOwner),
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleLastActivity),
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleRepository),
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleTarget),
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleReviewers)
            };

            // A free-text filter matches a row if any one column matches. A parameterized filter
            // needs every column to accept it.
            if (filter.IsNonParameterizedFilter)
                return IsFullMatch(review, filter, columnNames);

            return IsFilterParameterized(review, filter, columnNames);
        }

        bool IsFullMatch(object review, Filter filter, IList<string> columnNames)
        {
            foreach (string column in columnNames)
            {
                // The shared repository spec is passed for every row, including wrapped rows that
                // carry their own.
                string columnValue = QueryViewTableDefinition.GetColumnText(
                    column, review, mGetRepositorySpec.Get());

                if (filter.MatchFull(columnValue))
                    return true;
            }
            return false;
        }

        bool IsFilterParameterized(object review, Filter filter, IList<string> columnNames)
        {
            foreach (string column in columnNames)
            {
                string columnValue = QueryViewTableDefinition.GetColumnText(
                    column, review, mGetRepositorySpec.Get());

                // MatchParameter gets the column title, so the filter decides per column which
                // parameter applies. One rejection excludes the row.
                if (!filter.MatchParameter(columnValue, column))
                    return false;
            }
            return true;
        }

        void ForEachRealizedPanel(Action<MergeRequestPanel.MergeRequestPanel, object> action)
        {
            // RowsPresenter is null until the grid has been laid out, and then there are no panels
            // to visit.
            if (mList.RowsPresenter == null)
                return;

            var realizedPanels = mList.RowsPresenter.GetRealizedElements();

            foreach (var element in realizedPanels)
            {
                if (element == null)
                    continue;

                int rowIndex = ((TreeDataGridRow)element).RowIndex;

                // Column 0 is the only column, and TryGetCell returns null for rows without a
                // cell.
                var cell = mList.TryGetCell(0, rowIndex);

                if (cell == null)
                    continue;

                MergeRequestPanel.MergeRequestPanel panel =
                    cell.FindDescendantOfType<MergeRequestPanel.MergeRequestPanel>();

                if (panel == null)
                    continue;

                object review = DataGridOperations.GetNodeAtRow<object>(mList, rowIndex);

                action(panel, review);
            }
        }

        /// <summary>
        /// Runs when the grid prepares a cell for a row, including a recycled one, and rebinds its
        /// panel to that row's object.
        /// </summary>
        void List_CellPrepared(
            object sender, TreeDataGridCellEventArgs e)
        {
            MergeRequestPanel.MergeRequestPanel panel =
                e.Cell.FindDescendantOfType<MergeRequestPanel.MergeRequestPanel>();

            if (panel == null)
                return;

            panel.RefreshWith(DataGridOperations.GetNodeAtRow<object>(mList, e.RowIndex));
        }

        /// <summary>
        /// Runs when a cell is cleared, and disposes its panel before the cell is reused.
        /// </summary>
        void List_CellClearing(
            object sender, TreeDataGridCellEventArgs e)
        {
            MergeRequestPanel.MergeRequestPanel panel =
                e.Cell.FindDescendantOfType<MergeRequestPanel.MergeRequestPanel>();

            if (panel == null)
                return;

            panel.Dispose();
        }

        static List<object> SortByLastActivityDescending(IList<object> reviews)
        {
            var result = new List<object>(reviews);

            // Comparing b to a gives descending order, so the newest timestamp comes first.
            // List.Sort is not stable, so rows with equal timestamps may change order.
            result.Sort((a, b) => GetLastActivity(b).CompareTo(GetLastActivity(a)));

            return result;
        }

        static DateTime GetLastActivity(object objectInfo)
        {

            // Unwraps a wrapped row or casts a bare one; any other object throws
            // InvalidCastException.
            ReviewInfo review =
                (objectInfo is ExtendedRepObjectInfo extendedRepObjectInfo) ?
                (ReviewInfo)extendedRepObjectInfo.RepObjectInfo : 
                (ReviewInfo)objectInfo;

            return review.LocalModifiedTimeStamp;
        }

        void BuildComponents(
            IGetRepositorySpec getRepositorySpec,
            Func<BranchInfo> getWorkingBranch,
            out TreeDataGrid list,
            out FlatTreeDataGridSource<object> source)
        {
            list = new TreeDataGrid();

            source = new FlatTreeDataGridSource<object>(new List<object>());
            // Adds the single template column, whose factory creates a MergeRequestPanel for each
            // cell with the repository and working-branch callbacks.
            source.Columns.Add(TreeDataGrids.CreateTemplateColumn<object>(
                () => new MergeRequestPanel.MergeRequestPanel(getRepositorySpec, getWorkingBranch), true));

            list.Source = source;

            list.BorderThickness = new Avalonia.Thickness(0);
            list.ShowColumnHeaders = false;
            // Allows multiple selection, which is why the selection helpers return lists and take
            // the first entry.
            list.RowSelection.SingleSelect = false;
            
            mEventExceptionsCatcher.SetCellPreparedEvent(list, List_CellPrepared);
            mEventExceptionsCatcher.SetCellClearingEvent(list, List_CellClearing);
        }
    }
}
