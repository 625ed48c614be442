/*
 * Shows a merge request's review questions in a panel, either as a table or as an empty-state
 * message. Only the active one is kept as a child. The table and its double-tap handler are
 * created lazily the first time SetData receives a non-empty list and are reused afterwards. Until
 * then, Enable, Disable and Dispose do nothing. Double-tapping a row navigates to that comment,
 * unless pending unsaved changes cancel it.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using static AppUiFramework.PlasticImages;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff.Type;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Summary
{
    internal class QuestionListView : Panel
    {
        /// <summary>
        /// Attaches the double-tap handler in BuildComponents and detaches it in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        PlasticTable<CommentSummaryData.Question> mQuestionListTable;
        EmptyStateView mEmptyQuestionListView;
        /// <summary>
        /// The child currently shown, either the table or the empty-state view, so ReplaceView can
        /// remove it before adding another.
        /// </summary>
        Avalonia.Controls.Control mCurrentView;

        /// <summary>
        /// Only usable once a non-empty SetData has built the table.
        /// </summary>
        internal TreeDataGrid Table { get { return mQuestionListTable.Table; } }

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
        /// Any list with at least one question shows the table; a zero-length list shows the
        /// empty-state view.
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
            if (mQuestionListTable == null)
                return;

            mQuestionListTable.Table.IsEnabled = true;
            // The style class is toggled together with IsEnabled so the table's appearance matches
            // its state.
            TreeDataGrids.RemoveDisabledClass(mQuestionListTable.Table);
        }

        internal void Disable()
        {
            if (mQuestionListTable == null)
                return;

            mQuestionListTable.Table.IsEnabled = false;
            TreeDataGrids.AddDisabledClass(mQuestionListTable.Table);
        }

        internal void Dispose()
        {
            if (mQuestionListTable == null)
                return;

            // The handler is unhooked before the table is disposed, while the table instance is
            // still intact.
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mQuestionListTable.Table, QuestionsTable_DoubleTapped);
            mQuestionListTable.Dispose();
        }

        void QuestionsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            // The helper receives the callback rather than the handler acting directly on the raw
            // event.
            ProcessDataGridEvent.DoubleTapped(mQuestionListTable.Table,
                OnQuestionListTableDoubleTapped, args);
        }

        void OnQuestionListTableDoubleTapped()
        {
            // The unsaved-changes check runs first, so keeping pending edits stops navigation
            // before the selection is even read.
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
                return;

            CommentSummaryData.Question selectedQuestion = mQuestionListTable.GetSelectedRow();

            if (selectedQuestion == null)
                return;

            // Usage is tracked only when a question is selected and navigation actually proceeds.
            TrackFeatureUseEvent.For(mRepSpec, "navigate to code review comment from summary");

            mNavigate.ToComment(
                selectedQuestion.RepId,
                selectedQuestion.ItemId,
                selectedQuestion.RevisionId,
                selectedQuestion.ChangesetId,
                selectedQuestion.CommentId,
                selectedQuestion.Line);
        }

        /// <summary>
        /// Refilling passes the currently selected row as the row to reselect, so refreshing the
        /// data tries to keep the user's selection.
        /// </summary>
        void ShowQuestionListView(List<CommentSummaryData.Question> questions)
        {
            if (mQuestionListTable == null)
                BuildComponents();

            ((IPlasticTable<CommentSummaryData.Question>)mQuestionListTable).FillEntriesAndSelectRows(questions,
                new List<CommentSummaryData.Question> { mQuestionListTable.GetSelectedRow() },
                null);

            // When the table is already showing, it is removed and added back rather than
            // duplicated.
            ReplaceView(mQuestionListTable.Table);
        }

        void ShowEmptyQuestionListView()
        {
            // The empty-state view is created once and reused on later empty updates.
            if (mEmptyQuestionListView == null)
            {
                mEmptyQuestionListView = EmptyStateView.Small(
                    PlasticLocalization.GetString(PlasticLocalization.Name.QuestionListEmptyState),
                    AppUiFramework.PlasticImages.Name.EmptyStateQuestion);
            }

            ReplaceView(mEmptyQuestionListView);
        }

        /// <summary>
        /// Children is only changed here, keeping at most one view managed by this class at a time.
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
            // Arguments are evaluated left to right, so BuildColumns runs before
            // BuildFilterFunction and the filter receives the column names. The Edited column is
            // passed as the table's named column setting.
            mQuestionListTable = new PlasticTable<CommentSummaryData.Question>(
                QuestionListTableDefinition.BuildColumns(),
                QuestionListTableDefinition.BuildCellRenderFunction(),
                QuestionListTableDefinition.BuildSearchValueFunction(),
                System.Collections.Generic.EqualityComparer<CommentSummaryData.Question>.Default,
                QuestionListTableDefinition.BuildColumnComparers(),
                QuestionListTableDefinition.BuildFilterFunction(),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.EditedColumn),
                false,
                QuestionListTableDefinition.NAME,
                new Thickness(0),
                null);

            // Hooked up only once, because BuildComponents runs only while the table is still
            // null.
            mEventExceptionsCatcher.SetDoubleTappedEvent(mQuestionListTable.Table, QuestionsTable_DoubleTapped);
        }

        /// <summary>
        /// Set once in the constructor and used only when handling a double-tap.
        /// </summary>
        readonly RepositorySpec mRepSpec;
        readonly IBeforeShowDiffs mBeforeShowDiffs;
        readonly INavigate mNavigate;
    }
}
