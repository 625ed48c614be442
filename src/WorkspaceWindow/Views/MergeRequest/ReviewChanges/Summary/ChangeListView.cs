/*
 * Panel that shows the summary's change list, swapping between a table and an empty-state message
 * depending on whether the data has any rows. Both child views are created lazily, the first time
 * each is needed, and then reused; ReplaceView keeps just the current one among the panel's
 * children. Double-tapping a row navigates to its comment, and clicking a Status link navigates to
 * the changeset where the change was applied. Both actions first ask IBeforeShowDiffs whether
 * unsaved changes cancel them. Enable, Disable and Dispose do nothing until the table has been
 * built.
 */
using System.Collections.Generic;
using System.Linq;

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
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;

using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Summary
{
    internal class ChangeListView : Panel
    {
        /// <summary>
        /// Throws until SetData has received at least one change, because the table is only built
        /// then.
        /// </summary>
        internal TreeDataGrid Table { get { return mChangeListTable.Table; } }

        /// <summary>
        /// Only stores its dependencies; no child control exists until the first SetData.
        /// </summary>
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
        /// A list of zero changes shows the empty-state view instead of an empty table.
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

        /// <summary>
        /// Sets IsEnabled and removes the disabled style class together, so the table's look
        /// matches its state.
        /// </summary>
        internal void Enable()
        {
            if (mChangeListTable == null)
                return;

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

        /// <summary>
        /// Removes the double-tap handler registered in BuildComponents before disposing the table.
        /// The empty-state view needs no cleanup here.
        /// </summary>
        internal void Dispose()
        {
            if (mChangeListTable == null)
                return;

            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mChangeListTable.Table,
                ChangesTable_DoubleTapped);
            mChangeListTable.Dispose();
        }

        /// <summary>
        /// Routed through ProcessDataGridEvent, which receives OnChangeListTableDoubleTapped as its
        /// callback.
        /// </summary>
        void ChangesTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(mChangeListTable.Table, OnChangeListTableDoubleTapped, args);
        }

        void OnChangeListTableDoubleTapped()
        {
            // The unsaved-changes check comes before reading the selection, so a cancel leaves
            // everything as it was.
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
                return;

            CommentSummaryData.Change row = mChangeListTable.GetSelectedRow();

            // Nothing is selected, so there is nothing to navigate to.
            if (row == null)
                return;

            // Usage is recorded before navigating, and only when a row is actually selected.
            TrackFeatureUseEvent.For(mRepSpec, "navigate to code review comment from summary");
            mNavigate.ToComment(row.RepId, row.ItemId, row.RevisionId, row.ChangesetId, row.CommentId, row.Line);
        }

        /// <summary>
        /// Called by Status cells through the delegate given to BuildCellRenderFunction. It uses
        /// the clicked change itself rather than the selection.
        /// </summary>
        void OnLinkClicked(CommentSummaryData.Change change)
        {
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
                return;

            TrackFeatureUseEvent.For(mRepSpec, "navigate to applied code review changeset from summary");
            mNavigate.ToAppliedChangeset(change.RepId, change.AppliedInChangesetId);
        }

        void ShowChangeListView(List<CommentSummaryData.Change> changes)
        {
            if (mChangeListTable == null)
                BuildComponents();

            // The current selection, which is null on first build, is passed as the rows to
            // reselect. A refresh therefore keeps the selected row if the new list holds an equal
            // one under the default equality comparer.
            mChangeListTable.FillEntriesAndSelectRows(
                changes,
                new List<CommentSummaryData.Change>() { mChangeListTable.GetSelectedRow() },
                null);

            // Even when the table is already shown, ReplaceView removes it and adds it back.
            ReplaceView(mChangeListTable.Table);
        }

        void ShowEmptyChangeListView()
        {
            if (mEmptyChangeListView == null)
            {
                // Created on first use and reused on later empty updates.
                mEmptyChangeListView = EmptyStateView.Small(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyReviewChangesView),
                    AppUiFramework.PlasticImages.Name.OnboardingCloud);
            }

            ReplaceView(mEmptyChangeListView);
        }

        /// <summary>
        /// Removes the previous view before adding the new one, so the panel holds at most one of
        /// them as a child.
        /// </summary>
        void ReplaceView(Control view)
        {
            if (mCurrentView != null)
                Children.Remove(mCurrentView);

            mCurrentView = view;
            Children.Add(view);
        }

        void BuildComponents()
        {
            // C# evaluates arguments left to right, so BuildColumns sets the cached column names
            // before BuildFilterFunction reads them. The Modified date header is passed as a
            // column name.
            mChangeListTable = new PlasticTable<CommentSummaryData.Change>(
                ChangeListTableDefinition.BuildColumns(),
                ChangeListTableDefinition.BuildCellRenderFunction(OnLinkClicked),
                ChangeListTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<CommentSummaryData.Change>.Default,
                ChangeListTableDefinition.BuildColumnComparers(),
                ChangeListTableDefinition.BuildFilterFunction(),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn),
                false,
                ChangeListTableDefinition.NAME,
                new Avalonia.Thickness(0),
                null);

            // Dispose removes this same handler through the same catcher instance.
            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mChangeListTable.Table,
                ChangesTable_DoubleTapped);
        }

        /// <summary>
        /// The child currently shown; ReplaceView removes it before adding another view.
        /// </summary>
        Control mCurrentView;
        PlasticTable<CommentSummaryData.Change> mChangeListTable;
        EmptyStateView mEmptyChangeListView;
        RepositorySpec mRepSpec;
        IBeforeShowDiffs mBeforeShowDiffs;
        INavigate mNavigate;
        /// <summary>
        /// One catcher per view, used both to set and to unset the double-tap handler.
        /// </summary>
        EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
