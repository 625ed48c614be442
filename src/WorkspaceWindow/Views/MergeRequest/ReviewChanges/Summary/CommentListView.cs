/*
 * Panel that shows the summary's comments in a table, which is built and added in the constructor
 * and kept for the view's lifetime. SetData refills the table and tries to keep the current
 * selection; an empty list just leaves the table empty. Double-tapping a row records usage and
 * navigates to that comment, unless IBeforeShowDiffs reports that unsaved changes cancel it.
 * Dispose removes the double-tap handler before disposing the table.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff.Type;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;

using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Summary
{
    internal class CommentListView : Panel
    {
        /// <summary>
        /// Usable right after construction, because the constructor builds the table.
        /// </summary>
        internal TreeDataGrid Table { get { return mCommentsListTable.Table; } }

        internal CommentListView(
            RepositorySpec repSpec,
            IBeforeShowDiffs beforeShowDiffs,
            INavigate navigate)
        {
            mRepSpec = repSpec;
            mBeforeShowDiffs = beforeShowDiffs;
            mNavigate = navigate;

            // Building here means Table, SetData and Dispose can rely on the table existing.
            BuildComponents();
        }

        /// <summary>
        /// Has no empty-state branch; the selected row, possibly null, is passed so it can be
        /// reselected if the new list holds an equal entry.
        /// </summary>
        internal void SetData(List<CommentSummaryData.Comment> comments)
        {
            mCommentsListTable.FillEntriesAndSelectRows(
                comments,
                new List<CommentSummaryData.Comment>() { mCommentsListTable.GetSelectedRow() },
                null);
        }

        /// <summary>
        /// Switches IsEnabled and the disabled style class together.
        /// </summary>
        internal void Enable()
        {
            if (mCommentsListTable == null)
                return;

            mCommentsListTable.Table.IsEnabled = true;
            TreeDataGrids.RemoveDisabledClass(mCommentsListTable.Table);
        }

        internal void Disable()
        {
            if (mCommentsListTable == null)
                return;

            mCommentsListTable.Table.IsEnabled = false;
            TreeDataGrids.AddDisabledClass(mCommentsListTable.Table);
        }

        /// <summary>
        /// Unsets the handler through the same catcher that set it in BuildComponents, then
        /// disposes the table.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mCommentsListTable.Table,
                CommentsTable_DoubleTapped);
            mCommentsListTable.Dispose();
        }

        void CommentsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(mCommentsListTable.Table, OnCommentsListTableDoubleTapped, args);
        }

        /// <summary>
        /// Checks unsaved changes before reading the selection, and returns without navigating when
        /// nothing is selected.
        /// </summary>
        void OnCommentsListTableDoubleTapped()
        {
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
                return;

            CommentSummaryData.Comment row = mCommentsListTable.GetSelectedRow();

            if (row == null)
                return;

            TrackFeatureUseEvent.For(mRepSpec, "navigate to code review comment from summary");
            mNavigate.ToComment(row.RepId, row.ItemId, row.RevisionId, row.ChangesetId, row.CommentId, row.Line);
        }

        void BuildComponents()
        {
            // Arguments run left to right, so BuildColumns sets the column names before
            // BuildFilterFunction reads them; the Modified date header is passed as a column name.
            mCommentsListTable = new PlasticTable<CommentSummaryData.Comment>(
                CommentListTableDefinition.BuildColumns(),
                CommentListTableDefinition.BuildCellRenderFunction(),
                CommentListTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<CommentSummaryData.Comment>.Default,
                CommentListTableDefinition.BuildColumnComparers(),
                CommentListTableDefinition.BuildFilterFunction(),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn),
                false,
                CommentListTableDefinition.NAME,
                new Avalonia.Thickness(0),
                null);

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mCommentsListTable.Table,
                CommentsTable_DoubleTapped);

            // The table is the panel's only child, added once here.
            Children.Add(mCommentsListTable.Table);
        }

        PlasticTable<CommentSummaryData.Comment> mCommentsListTable;
        RepositorySpec mRepSpec;
        IBeforeShowDiffs mBeforeShowDiffs;
        INavigate mNavigate;
        EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
