/*
 * Hosts the review summary's change list. It swaps between a lazily built table and an empty-state
 * hint, depending on whether SetData receives any changes. The table is assembled from the
 * ChangeListTableDefinition factories. Both the double-tap handler and the status-cell link check
 * IBeforeShowDiffs before navigating, so unsaved edits can cancel the jump, and each records a
 * feature-use event. A double-tap opens the selected comment, while a link click opens the
 * changeset the change was applied in. Enable, Disable and Dispose do nothing until the table
 * exists.
 */
using System.Collections.Generic;

using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Summary;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Summary
{
    internal class ChangeListView : Avalonia.Controls.Panel
    {
        /// <summary>
        /// Throws if read before SetData has shown a non-empty list, because the table is only
        /// built at that point.
        /// </summary>
        internal Avalonia.Controls.TreeDataGrid Table { get { return mChangeListTable.Table; } }

        internal ChangeListView(
            RepositorySpec repSpec,
            IBeforeShowDiffs beforeShowDiffs,
            INavigate navigate)
        {
            mRepSpec = repSpec;
            mBeforeShowDiffs = beforeShowDiffs;
            mNavigate = navigate;
        }

        /// <summary>
        /// changes must not be null. A later call with an empty list keeps the built table but
        /// displays the empty view in its place.
        /// </summary>
        internal void SetData(List<CommentSummaryData.Change> changes)
        {
            if (changes.Count > 0)
            {
                ShowChangeListView(changes);
                return;
            }

            ShowEmptyChangeListView();
        }

        internal void Enable()
        {
            if (mChangeListTable == null)
                return;

            // The disabled style class is added or removed alongside IsEnabled, in both Enable and
            // Disable.
            mChangeListTable.Table.IsEnabled = true;
            TreeDataGrids.RemoveDisabledClass(mChangeListTable.Table);
        }

        internal void Disable()
        {
            if (mChangeListTable == null)
                return;

            mChangeListTable.Table.IsEnabled = false;
            TreeDataGrids.AddDisabledClass(mChangeListTable.Table);
        }

        internal void Dispose()
        {
            if (mChangeListTable == null)
                return;

            // Unregisters the same handler and translator that BuildComponents registered, so the
            // table stops calling back into this view.
            EventExceptionsCatcher.UnsetDoubleTappedEvent(
                mChangeListTable.Table, ChangesTable_DoubleTapped, mEventsTranslator);

            mChangeListTable.Dispose();
        }

        void ChangesTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mChangeListTable.Table, OnChangeListTableDoubleTapped, args);
        }

        void OnChangeListTableDoubleTapped()
        {
            // Navigation is skipped when the user cancels because of unsaved changes, or when no
            // row is selected.
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
                return;

            CommentSummaryData.Change change = mChangeListTable.GetSelectedRow();

            if (change == null)
                return;

            TrackFeatureUseEvent.For(mRepSpec, "navigate to code review comment from summary");

            mNavigate.ToComment(
                change.RepId, change.ItemId, change.RevisionId, change.ChangesetId,
                change.CommentId, change.Line);
        }

        void OnLinkClicked(CommentSummaryData.Change change)
        {
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
                return;

            TrackFeatureUseEvent.For(mRepSpec, "navigate to applied code review changeset from summary");

            mNavigate.ToAppliedChangeset(
                change.RepId, change.AppliedInChangesetId);
        }

        void ShowChangeListView(List<CommentSummaryData.Change> changes)
        {
            // The table is built once, on the first non-empty data, and reused for every later
            // refill.
            if (mChangeListTable == null)
                BuildComponents();

            ((IPlasticTable<CommentSummaryData.Change>)mChangeListTable).FillEntriesAndSelectRows(
                changes, new List<CommentSummaryData.Change> { mChangeListTable.GetSelectedRow() }, null);

            // If the empty hint was showing, this puts the table back in its place.
            ReplaceView(mChangeListTable.Table);
        }

        void ShowEmptyChangeListView()
        {
            if (mEmptyChangeListView == null)
            {
                mEmptyChangeListView = EmptyStateView.Small(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyChangeListHint),
                    PlasticImages.Name.ReviewBranch);
            }

            ReplaceView(mEmptyChangeListView);
        }

        /// <summary>
        /// Removes the previous view before adding the new one. This keeps at most one of the table
        /// or the empty hint as this panel's child.
        /// </summary>
        void ReplaceView(Avalonia.Controls.Control view)
        {
            if (mCurrentView != null)
                Children.Remove(mCurrentView);

            mCurrentView = view;
            Children.Add(view);
        }

        void BuildComponents()
        {
            // Arguments are evaluated left to right, so BuildColumns fills the column names before
            // BuildFilterFunction reads them. Rows compare with default equality and start sorted
            // ascending by the change column.
            mChangeListTable = new PlasticTable<CommentSummaryData.Change>(
                ChangeListTableDefinition.BuildColumns(),
                ChangeListTableDefinition.BuildCellRenderFunction(OnLinkClicked),
                ChangeListTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<CommentSummaryData.Change>.Default,
                ChangeListTableDefinition.BuildColumnComparers(),
                ChangeListTableDefinition.BuildFilterFunction(),
                TableSorterDirection.Ascending,
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangeListColumn),
                true,
                ChangeListTableDefinition.NAME,
                new Avalonia.Thickness(0),
                null);

            EventExceptionsCatcher.SetDoubleTappedEvent(
                mChangeListTable.Table, ChangesTable_DoubleTapped, mEventsTranslator);
        }

        PlasticTable<CommentSummaryData.Change> mChangeListTable;
        EmptyStateView mEmptyChangeListView;
        Avalonia.Controls.Control mCurrentView;

        readonly RepositorySpec mRepSpec;
        readonly IBeforeShowDiffs mBeforeShowDiffs;
        readonly INavigate mNavigate;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
