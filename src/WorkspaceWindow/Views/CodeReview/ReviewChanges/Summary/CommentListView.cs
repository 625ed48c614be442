/*
 * Shows code review comment summaries in one table inside a panel, and a double-tap on a row jumps
 * to that comment. The constructor builds the table at once. SetData refills the table, Enable and
 * Disable toggle it, and Dispose unhooks the double-tap handler and releases the table. A
 * double-tap goes through ProcessDataGridEvent to OnCommentsListTableDoubleTapped, which checks
 * for unsaved changes and a selected row before it calls the navigator.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Summary;

using AppUiFramework.Constants;
using AppUiFramework.ControlBuilder.SizesAndMargins;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.DataGrid.Table.AvaloniaControls;
using AppUiFramework.Exceptions;
using AppUiFramework.PlasticImages;
using AppUiFramework.Theme.StylesAndImages;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Summary
{
    internal class CommentListView : Panel
    {
        /// <summary>
        /// The table is created here rather than lazily, so unlike the question list it exists for
        /// the whole life of the view.
        /// </summary>
        internal CommentListView(
            RepositorySpec repSpec,
            IBeforeShowDiffs beforeShowDiffs,
            INavigate navigate)
        {
            mRepSpec = repSpec;
            mBeforeShowDiffs = beforeShowDiffs;
            mNavigate = navigate;

            BuildComponents();
        }

        /// <summary>
        /// Replaces all rows with the given comments. The row selected before the refill, which may
        /// be null, is passed as the row to select afterwards.
        /// </summary>
        internal void SetData(List<CommentSummaryData.Comment> comments)
        {
            ((IPlasticTable<CommentSummaryData.Comment>)mCommentsListTable).FillEntriesAndSelectRows(
                comments,
                new List<CommentSummaryData.Comment> {
                    mCommentsListTable.GetSelectedRow()
                },
                null);
        }

        internal void Enable()
        {
            if (mCommentsListTable == null)
                return;

            mCommentsListTable.Table.IsEnabled = true;
            // Setting IsEnabled does not change the disabled style class, so this method and
            // Disable change both together.
            AppUiFramework.ControlBuilder.TreeDataGrids.RemoveDisabledClass(mCommentsListTable.Table);
        }

        internal void Disable()
        {
            if (mCommentsListTable == null)
                return;

            mCommentsListTable.Table.IsEnabled = false;
            AppUiFramework.ControlBuilder.TreeDataGrids.AddDisabledClass(mCommentsListTable.Table);
        }

        /// <summary>
        /// Removes the double-tap handler using the same handler and translator instance that
        /// BuildComponents registered, then disposes the table.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetDoubleTappedEvent(
                mCommentsListTable.Table, CommentsTable_DoubleTapped, mEventsTranslator);

            mCommentsListTable.Dispose();
        }

        void CommentsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            // Hands the raw routed event to ProcessDataGridEvent, with
            // OnCommentsListTableDoubleTapped as the callback to run.
            ProcessDataGridEvent.DoubleTapped(mCommentsListTable.Table, OnCommentsListTableDoubleTapped, args);
        }

        void OnCommentsListTableDoubleTapped()
        {
            // When IsCanceledByUnsavedChanges returns true, the method returns before any tracking
            // or navigation happens.
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
                return;

            CommentSummaryData.Comment selected = mCommentsListTable.GetSelectedRow();

            // A double-tap with no selected row does nothing.
            if (selected == null)
                return;

            // Feature use is recorded only after both checks pass; the question list records the
            // same event text.
            TrackFeatureUseEvent.For(mRepSpec, "navigate to code review comment from summary");

            // Passes the comment's repository, item, revision, changeset, comment id and line to
            // the navigator.
            mNavigate.ToComment(
                selected.RepId, selected.ItemId,
                selected.RevisionId, selected.ChangesetId,
                selected.CommentId, selected.Line);
        }

        void BuildComponents()
        {
            mCommentsListTable = new PlasticTable<CommentSummaryData.Comment>(
                CommentListTableDefinition.BuildColumns(),
                CommentListTableDefinition.BuildCellRenderFunction(),
                CommentListTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<CommentSummaryData.Comment>.Default,
                CommentListTableDefinition.BuildColumnComparers(),
                CommentListTableDefinition.BuildFilterFunction(),
                0, PlasticLocalization.GetString(PlasticLocalization.Name.CommentLabel),
                true, "CommentList", new Thickness(0), null);

            // Registers the double-tap through EventExceptionsCatcher with mEventsTranslator.
            // Dispose must pass the same handler and translator to remove it.
            EventExceptionsCatcher.SetDoubleTappedEvent(
                mCommentsListTable.Table, CommentsTable_DoubleTapped, mEventsTranslator);

            // The table is the panel's only child, and it stays there for the life of the view.
            Children.Add(mCommentsListTable.Table);
        }

        PlasticTable<CommentSummaryData.Comment> mCommentsListTable;

        readonly RepositorySpec mRepSpec;
        readonly IBeforeShowDiffs mBeforeShowDiffs;
        readonly INavigate mNavigate;
        /// <summary>
        /// Created once with the view, so registration and removal of the double-tap handler use
        /// the same instance.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
