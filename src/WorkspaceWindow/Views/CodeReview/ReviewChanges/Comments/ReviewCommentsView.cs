/*
 * Shows the comments of one line as a vertical stack of ReviewCommentView rows inside a scroll
 * viewer. It also serves as the ICommentsView that rows call back into to scroll to, focus, or
 * enable and disable other comments. SetData and UpdateComments both go through
 * FillCommentsPanels, which refills existing rows by position, creates rows for extra comments and
 * removes surplus rows. SetData also stores the current SEID and scrolls the view, while
 * UpdateComments reuses that SEID and leaves the scroll position alone. Every child of the stack
 * is cast to ReviewCommentView, so nothing else may be added to it.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Layout;

using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments.CommentViewOperations;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments.ChangeCommentTypePanelLogic;

using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Comments
{
    public class ReviewCommentsView : DockPanel, ICommentsView
    {
        internal StackPanel CommentsPanel { get { return mCommentsPanel; } }

        public ReviewCommentsView(
            Window parentWindow,
            IReviewCommentOperations operations,
            IChangeCodeReviewIconType changeIconType,
            IDataProvider usersProvider)
        {
            mParentWindow = parentWindow;
            mOperations = operations;
            mChangeIconType = changeIconType;
            mUsersProvider = usersProvider;

            BuildComponents();
        }

        internal void SetData(
            long selectedCommentId,
            List<CodeReviewCommentIndented> comments,
            SEID currentSEID,
            string server)
        {
            // Stored so that later calls to UpdateComments fill rows with the same SEID.
            mCurrentSEID = currentSEID;

            FillCommentsPanels(
                mParentWindow,
                mCommentsPanel,
                selectedCommentId,
                comments,
                mCurrentSEID,
                server,
                this,
                mOperations,
                mChangeIconType,
                mUsersProvider);

            // Scrolling runs after the fill, so the selected comment's row already exists.
            ScrollToCommentView(selectedCommentId);
        }

        internal void UpdateComments(
            string server,
            List<CodeReviewCommentIndented> comments)
        {
            // Passes -1 as the selected comment, which is the same value ScrollToCommentView
            // treats as having no selection. No scrolling follows, so the view keeps its place.
            FillCommentsPanels(
                mParentWindow,
                mCommentsPanel,
                -1,
                comments,
                mCurrentSEID,
                server,
                this,
                mOperations,
                mChangeIconType,
                mUsersProvider);
        }

        internal void CleanData()
        {
            // The children are copied to a list first, because they are removed inside the loop.
            List<ReviewCommentView> commentViews = mCommentsPanel.Children
                .Cast<ReviewCommentView>()
                .ToList();

            foreach (ReviewCommentView view in commentViews)
            {
                mCommentsPanel.Children.Remove(view);
                view.Dispose();
            }
        }

        internal void HandleUnsavedComment(out bool cancel)
        {
            cancel = false;
            // Rows are asked in order, and the first one that sets cancel stops the walk, so later
            // rows are never asked.
            foreach (Control control in mCommentsPanel.Children)
            {
                ((ReviewCommentView)control).HandleUnsavedComment(out cancel);
                if (cancel)
                    return;
            }
        }

        internal void Dispose()
        {
            // Only disposes the rows; they stay in the panel, unlike in CleanData.
            foreach (Control control in mCommentsPanel.Children)
            {
                ((ReviewCommentView)control).Dispose();
            }
        }

        void ICommentsView.EnsureVisible(long commentId)
        {
            // A comment id that has no row is ignored silently.
            ReviewCommentView view = FindCommentPanel(mCommentsPanel, commentId);
            if (view == null)
                return;

            view.BringIntoView();
        }

        void ICommentsView.FocusTextView(long commentId)
        {
            ReviewCommentView view = FindCommentPanel(mCommentsPanel, commentId);
            if (view == null)
                return;

            view.FocusTextBox();
        }

        void ICommentsView.BeforeChangeToEditionMode(out bool cancel)
        {
            HandleUnsavedComment(out cancel);
        }

        void ICommentsView.UpdateCommentsButtonsStatus(bool enabled)
        {
            // Every child must implement ICommentView. Rows with empty text and rows currently
            // being edited are skipped, so only read-only rows with text have their buttons
            // toggled.
            foreach (ICommentView viewControl in mCommentsPanel.Children)
            {
                if (string.IsNullOrEmpty(viewControl.GetText()))
                    continue;

                if (viewControl.IsTextViewEditable())
                    continue;

                if (enabled)
                {
                    viewControl.EnableCommentButtons();
                    continue;
                }

                viewControl.DisableCommentButtons();
            }
        }

        void ScrollToCommentView(long selectedCommentId)
        {
            // A value of -1 means no comment is selected, and the view then jumps to the top.
            if (selectedCommentId != -1)
            {
                ((ICommentsView)this).EnsureVisible(selectedCommentId);
                return;
            }

            mScrollViewer.ScrollToHome();
        }

        static void FillCommentsPanels(
            Window parentWindow,
            StackPanel commentsPanel,
            long selectedCommentId,
            List<CodeReviewCommentIndented> comments,
            SEID currentSEID,
            string server,
            ICommentsView view,
            IReviewCommentOperations operations,
            IChangeCodeReviewIconType changeIconType,
            IDataProvider usersProvider)
        {
            var commentsToAdd = new List<Control>();
            var commentsToRemove = new List<Control>();

            int panelCommentsCount = commentsPanel.Children.Count;
            int commentsCount = comments.Count;

            // Walks up to the larger of the two counts. With 3 rows and 5 comments, rows 0 to 2
            // are refilled and 2 new rows are created for comments 3 and 4. With 5 rows and 2
            // comments, rows 0 and 1 are refilled and rows 2 to 4 are queued for removal.
            for (int i = 0; i < System.Math.Max(panelCommentsCount, commentsCount); ++i)
            {
                if (i < panelCommentsCount && i < commentsCount)
                {
                    var panel = (ReviewCommentView)commentsPanel.Children[i];

                    var comment = comments[i];

                    // The selection and reply flags are worked out against the full comment list,
                    // so a row can tell whether any other comment replies to it.
                    panel.SetData(
                        view,
                        operations,
                        comment,
                        IsCommentSelected.For(comment.Comment.Id, selectedCommentId),
                        HasCommentReply.Any(comment.Comment.Id, comments),
                        HasCommentReply.AnyDiscarded(comment.Comment.Id, comments),
                        currentSEID,
                        server);
                    continue;
                }

                // Only reached once the existing rows are used up, so comments[i] is always in
                // range here.
                if (i >= panelCommentsCount)
                {
                    var commentView = new ReviewCommentView(
                        parentWindow, changeIconType, usersProvider);
                    DockPanel.SetDock(commentView, Dock.Top);

                    var comment = comments[i];

                    commentView.SetData(
                        view,
                        operations,
                        comment,
                        IsCommentSelected.For(comment.Comment.Id, selectedCommentId),
                        HasCommentReply.Any(comment.Comment.Id, comments),
                        HasCommentReply.AnyDiscarded(comment.Comment.Id, comments),
                        currentSEID,
                        server);

                    commentsToAdd.Add(commentView);
                    continue;
                }

                // Only reached once the comments are used up, so this row has no comment left and
                // must go.
                if (i >= commentsCount)
                {
                    commentsToRemove.Add(commentsPanel.Children[i]);
                    continue;
                }
            }

            // Removal waits until after the loop, because removing inside it would shift
            // Children[i] away from comments[i].
            foreach (var viewToRemove in commentsToRemove)
            {
                commentsPanel.Children.Remove(viewToRemove);
            }

            // New rows are appended in comment order, so row positions keep matching comment
            // indexes on the next fill.
            foreach (var viewToAdd in commentsToAdd)
            {
                commentsPanel.Children.Add(viewToAdd);
            }
        }

        static ReviewCommentView FindCommentPanel(StackPanel commentsPanel, long commentId)
        {
            // Returns the first row whose Id matches, or null when there is none.
            foreach (ReviewCommentView view in commentsPanel.Children)
            {
                if (view.Id == commentId)
                    return view;
            }

            return null;
        }

        void BuildComponents()
        {
            mCommentsPanel = new StackPanel();
            mCommentsPanel.Orientation = Orientation.Vertical;

            mScrollViewer = new ScrollViewer();
            // The vertical scroll bar appears only when the rows are taller than the viewport.
            mScrollViewer.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            mScrollViewer.Content = mCommentsPanel;

            Children.Add(mScrollViewer);
        }

        /// <summary>
        /// Set only by SetData and reused by UpdateComments.
        /// </summary>
        SEID mCurrentSEID;

        ScrollViewer mScrollViewer;
        StackPanel mCommentsPanel;

        readonly IReviewCommentOperations mOperations;
        readonly IChangeCodeReviewIconType mChangeIconType;
        readonly IDataProvider mUsersProvider;
        readonly Window mParentWindow;
    }
}
