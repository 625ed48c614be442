/*
 * Shows a scrollable vertical list of review comment views, one per entry in the comment list it
 * is given, and answers the callbacks those views make through ICommentsView. SetData and
 * UpdateComments both refill the list through FillCommentsPanels, which reuses existing views by
 * position, creates missing ones and removes extras instead of rebuilding everything. SetData also
 * records the current SEID, which UpdateComments later reuses, and scrolls either to the selected
 * comment or to the top. Every child of the stack panel is treated as a ReviewCommentView, and
 * lookups by comment id walk the children in display order.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using Codice.CM.Common;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments.ChangeCommentTypePanelLogic;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments.CommentViewOperations;


namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Comments
{
    public class ReviewCommentsView : DockPanel, ICommentsView
    {
        internal StackPanel CommentsPanel { get => mCommentsPanel; }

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
            // The SEID is kept so later UpdateComments calls can pass it along; until SetData has
            // run, the field holds its default.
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

            // Scrolling runs after the refill, so the view for the selected id already exists when
            // it is looked up.
            ScrollToCommentView(selectedCommentId);
        }

        internal void UpdateComments(
            string server,
            List<CodeReviewCommentIndented> comments)
        {
            // Passes -1, the same value ScrollToCommentView treats as no selection; unlike
            // SetData, it does not scroll, so the reader's position is left alone.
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
            // ToList takes a snapshot so children can be removed while iterating. Each view is
            // both removed and disposed, leaving the panel empty.
            foreach (ReviewCommentView commentPanel in mCommentsPanel.Children.Cast<ReviewCommentView>().ToList())
            {
                mCommentsPanel.Children.Remove(commentPanel);
                commentPanel.Dispose();
            }
        }

        internal void HandleUnsavedComment(out bool cancel)
        {
            cancel = false;

            // Each view may overwrite cancel. The loop stops at the first view that sets it, so
            // later views are not asked and cancel stays true.
            foreach (ReviewCommentView view in mCommentsPanel.Children)
            {
                view.HandleUnsavedComment(out cancel);

                if (cancel)
                    return;
            }
        }

        internal void Dispose()
        {
            // Views are disposed but stay in the panel, unlike CleanData, which also removes them.
            foreach (ReviewCommentView view in mCommentsPanel.Children)
                view.Dispose();
        }

        void ICommentsView.EnsureVisible(long commentId)
        {
            ReviewCommentView view = FindCommentPanel(mCommentsPanel, commentId);
            // An id with no matching view is silently ignored.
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
            // Every child is cast to ICommentView. Views with empty text, and views whose text is
            // currently editable, are skipped, so a comment being edited keeps its own button
            // state.
            List<ICommentView> views = mCommentsPanel.Children.Select(o => (ICommentView)o).ToList();
            foreach (ICommentView view in views)
            {
                if (string.IsNullOrEmpty(view.GetText()))
                    continue;

                if (view.IsTextViewEditable())
                    continue;

                if (enabled)
                    view.EnableCommentButtons();
                else
                    view.DisableCommentButtons();
            }
        }

        void ScrollToCommentView(long selectedCommentId)
        {
            // -1 means no selected comment, and the list scrolls back to the top instead.
            if (selectedCommentId != -1)
            {
                (this as ICommentsView).EnsureVisible(selectedCommentId);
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
            IDataProvider usersProvider
            )
        {
            List<Control> newControls = new List<Control>();
            List<Control> removedControls = new List<Control>();

            // Views are matched to comments by index, up to the larger of the two counts. With 3
            // views and 5 comments, indexes 0-2 reuse views and 3-4 get new ones. With 5 views and
            // 2 comments, 0-1 are updated and 2-4 are queued for removal. At most one of the two
            // lists ends up non-empty.
            int currentCommentCount = commentsPanel.Children.Count;
            int expectedCommentCount = comments.Count;
            int maxCommentCount = System.Math.Max(currentCommentCount, expectedCommentCount);

            for (int i = 0; i < maxCommentCount; i++)
            {
                // Update current visible comment replace its info with the new one
                if (i < currentCommentCount && i < expectedCommentCount)
                {
                    ReviewCommentView commentView = (ReviewCommentView)commentsPanel.Children[i];
                    CodeReviewCommentIndented commentInfo = comments[i];

                    // The reply checks receive the whole comments list, not only the entries
                    // before index i.
                    commentView.SetData(
                        view,
                        operations,
                        commentInfo,
                        IsCommentSelected.For(commentInfo.Comment.Id, selectedCommentId),
                        HasCommentReply.Any(commentInfo.Comment.Id, comments),
                        HasCommentReply.AnyDiscarded(commentInfo.Comment.Id, comments),
                        currentSEID,
                        server);
                    continue;
                }

                // Add comment if not visible, but we expect one in that position
                if (i >= currentCommentCount)
                {
                    ReviewCommentView commentView = new ReviewCommentView(
                        parentWindow, changeIconType, usersProvider);
                    // New views are docked to the top and only collected here; they are appended
                    // after the loop.
                    DockPanel.SetDock(commentView, Dock.Top);

                    CodeReviewCommentIndented commentInfo = comments[i];
                    commentView.SetData(
                        view,
                        operations,
                        commentInfo,
                        IsCommentSelected.For(commentInfo.Comment.Id, selectedCommentId),
                        HasCommentReply.Any(commentInfo.Comment.Id, comments),
                        HasCommentReply.AnyDiscarded(commentInfo.Comment.Id, comments),
                        currentSEID,
                        server);

                    newControls.Add(commentView);
                    continue;
                }

                // Current comment not needed as the current comment count is larger than the expected one
                if (i >= expectedCommentCount)
                {
                    removedControls.Add(commentsPanel.Children[i]);
                    continue;
                }
            }

            // Remove non-used comments
            foreach (ReviewCommentView control in removedControls)
            {
                commentsPanel.Children.Remove(control);
            }

            // New views are appended after the reused ones, so from index currentCommentCount on
            // their order matches the comment list.
            foreach (ReviewCommentView control in newControls)
            {
                commentsPanel.Children.Add(control);
            }
        }

        static ReviewCommentView FindCommentPanel(StackPanel commentsPanel, long commentId)
        {
            // Linear search in display order: the first view with a matching Id wins, and null is
            // returned when none matches.
            foreach (ReviewCommentView commentView in commentsPanel.Children)
            {
                if (commentView.Id == commentId)
                    return commentView;
            }

            return null;
        }

        void BuildComponents()
        {
            mCommentsPanel = new StackPanel();
            mCommentsPanel.Orientation = Orientation.Vertical;

            mScrollViewer = new ScrollViewer();
            // The vertical scrollbar appears only when the comments are taller than the viewport.
            mScrollViewer.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            mScrollViewer.Content = mCommentsPanel;

            Children.Add(mScrollViewer);
        }

        SEID mCurrentSEID;

        ScrollViewer mScrollViewer;
        StackPanel mCommentsPanel;

        readonly IReviewCommentOperations mOperations;
        readonly IChangeCodeReviewIconType mChangeIconType;
        readonly IDataProvider mUsersProvider;
        readonly Window mParentWindow;
    }
}
