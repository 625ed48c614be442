/*
 * Shows pending code review questions, switching between a table and an empty-state message
 * depending on whether any questions are passed. Each control is created lazily the first time it
 * is needed and then kept; ReplaceView swaps whichever one is current as the panel's child. The
 * table may never be built, so Enable, Disable and Dispose skip their work while it is null.
 * Double-tapping a question row runs the same unsaved-changes check, tracking and navigation as
 * the comment list.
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
    internal class QuestionListView : Panel
    {
        /// <summary>
        /// Nothing is built here; the panel stays empty until the first SetData call.
        /// </summary>
        internal QuestionListView(
            RepositorySpec repSpec,
            IBeforeShowDiffs beforeShowDiffs,
            INavigate navigate)
        {
            mRepSpec = repSpec;
            mBeforeShowDiffs = beforeShowDiffs;
            mNavigate = navigate;
        }

        /// <summary>
        /// Example: three questions build the table if needed and show it. An empty list shows the
        /// empty-state view instead, and a table that was already built keeps its last rows while
        /// hidden.
        /// </summary>
        internal void SetData(List<CommentSummaryData.Question> questions)
        {
            if (questions.Count > 0)
            {
                ShowQuestionListView(questions);
                return;
            }

            ShowEmptyQuestionListView();
        }

        internal void Enable()
        {
            // The table is built only by the first non-empty SetData, so before that there is
            // nothing to enable.
            if (mQuestionListTable == null)
                return;

            mQuestionListTable.Table.IsEnabled = true;
            AppUiFramework.ControlBuilder.TreeDataGrids.RemoveDisabledClass(mQuestionListTable.Table);
        }

        internal void Disable()
        {
            if (mQuestionListTable == null)
                return;

            mQuestionListTable.Table.IsEnabled = false;
            AppUiFramework.ControlBuilder.TreeDataGrids.AddDisabledClass(mQuestionListTable.Table);
        }

        internal void Dispose()
        {
            // If SetData has only ever received empty lists, no handler was registered and no
            // table exists, so there is nothing to release.
            if (mQuestionListTable == null)
                return;

            EventExceptionsCatcher.UnsetDoubleTappedEvent(
                mQuestionListTable.Table, QuestionsTable_DoubleTapped, mEventsTranslator);

            mQuestionListTable.Dispose();
        }

        void QuestionsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(mQuestionListTable.Table, OnQuestionListTableDoubleTapped, args);
        }

        void OnQuestionListTableDoubleTapped()
        {
            // If IsCanceledByUnsavedChanges returns true, the method stops before tracking or
            // navigating.
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
                return;

            CommentSummaryData.Question selected = mQuestionListTable.GetSelectedRow();

            // A double-tap without a selected row does nothing.
            if (selected == null)
                return;

            TrackFeatureUseEvent.For(mRepSpec, "navigate to code review comment from summary");

            // Questions navigate to their comment with the same identifiers as the comment list.
            mNavigate.ToComment(
                selected.RepId, selected.ItemId,
                selected.RevisionId, selected.ChangesetId,
                selected.CommentId, selected.Line);
        }

        void ShowQuestionListView(List<CommentSummaryData.Question> questions)
        {
            // The table is built on the first non-empty list and reused for later refills. Each
            // refill passes the previously selected row, which may be null, for reselection.
            if (mQuestionListTable == null)
                BuildComponents();

            ((IPlasticTable<CommentSummaryData.Question>)mQuestionListTable).FillEntriesAndSelectRows(questions,
                new List<CommentSummaryData.Question> {
                    mQuestionListTable.GetSelectedRow()
                },
                null);

            // Also runs when the table is already shown, in which case it is removed and re-added
            // on every non-empty refill.
            ReplaceView(mQuestionListTable.Table);
        }

        void ShowEmptyQuestionListView()
        {
            if (mEmptyQuestionListView == null)
            {
                // Created once and reused on every later empty refill.
                mEmptyQuestionListView = EmptyStateView.Small(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoQuestionsPendingToAnswer),
                    AppUiFramework.PlasticImages.Name.EmptyChangelist);
            }

            ReplaceView(mEmptyQuestionListView);
        }

        /// <summary>
        /// Keeps at most one child from this class, because the previous view is removed before the
        /// new one is added. Example: with the table shown, an empty list removes the table and
        /// adds the empty view, and mCurrentView then points to the empty view.
        /// </summary>
        void ReplaceView(Control view)
        {
            if (mCurrentView != null)
                Children.Remove(mCurrentView);

            mCurrentView = view;
            Children.Add(view);
        }

        /// <summary>
        /// The table is not added to Children here; ShowQuestionListView places it through
        /// ReplaceView. The argument order runs BuildColumns before BuildFilterFunction, which
        /// needs the column names that BuildColumns stores.
        /// </summary>
        void BuildComponents()
        {
            mQuestionListTable = new PlasticTable<CommentSummaryData.Question>(
                QuestionListTableDefinition.BuildColumns(),
                QuestionListTableDefinition.BuildCellRenderFunction(),
                QuestionListTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<CommentSummaryData.Question>.Default,
                QuestionListTableDefinition.BuildColumnComparers(),
                QuestionListTableDefinition.BuildFilterFunction(),
                0, PlasticLocalization.GetString(PlasticLocalization.Name.QuestionColumn),
                true, QuestionListTableDefinition.NAME, new Thickness(0), null);

            EventExceptionsCatcher.SetDoubleTappedEvent(
                mQuestionListTable.Table, QuestionsTable_DoubleTapped, mEventsTranslator);
        }

        PlasticTable<CommentSummaryData.Question> mQuestionListTable;
        /// <summary>
        /// The control currently added to Children, or null before the first SetData call.
        /// </summary>
        Control mCurrentView;
        EmptyStateView mEmptyQuestionListView;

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
