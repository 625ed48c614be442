/*
 * Shows a merge request's conversation inside a themed border: a write-conversation editor on top
 * and, beneath it, a stack of comment panels grouped under today, yesterday, last-week and older
 * headings. SetComments rebuilds that stack from scratch, disposing the previous panels first, and
 * BuildCommentPanel chooses a timeline, file-change or conversation panel for each comment by its
 * type. SetMergeInfo stores the destination branch name and hidden-branch flag that later
 * SetComments calls pass to the panels, so new values reach the panels only on the next rebuild.
 * The constructor's dependencies are kept in fields and reused for every comment panel.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Layout;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Controls.RichTextBox;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

using Codice.CM.Common;
using Codice.Client.Common;
using RichTextBoxControls = AppUiFramework.Controls.RichTextBox;
using TextBlocksControlBuilder = AppUiFramework.ControlBuilder.TextBlocks;
using ThemeCornerRadius = AppUiFramework.Theme.ThemeCornerRadius;
using ThemeBrushes = AppUiFramework.Theme.ThemeBrushes;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    internal class ConversationDetailsPanel : Border
    {
        /// <summary>
        /// The stack holding group headings and comment panels, below the write-conversation
        /// editor.
        /// </summary>
        internal StackPanel CommentsPanel { get { return mCommentsPanel; } }

        internal ConversationDetailsPanel(
            RepositorySpec repSpec,
            MergeRequestStatus mergeRequestStatus,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            TimelineCommentPanel.ILaunchDiffs launchDiffs,
            FileChangeCommentPanel.INavigate navigate,
            RichTextBoxControls.UsersCompletionPopup.IDataProvider usersProvider)
        {
            // Kept so every SetComments rebuild can pass the same dependencies to each new comment
            // panel.
            mRepSpec = repSpec;
            mConversationDetailsPanelOperations = conversationDetailsPanelOperations;
            mLaunchDiffs = launchDiffs;
            mNavigate = navigate;
            mUsersProvider = usersProvider;

            BuildComponents(mergeRequestStatus,
                conversationDetailsPanelOperations,
                usersProvider);
        }

        /// <summary>
        /// Only the status is applied at once, to the write panel; the branch name and hidden flag
        /// are just stored, and panels already shown keep the values they were built with until
        /// SetComments runs again.
        /// </summary>
        internal void SetMergeInfo(
            MergeRequestStatus mergeRequestStatus,
            string mergeDestinationBranchName,
            bool isBranchHidden)
        {
            mMergeDestinationBranchName = mergeDestinationBranchName;
            mIsBranchHidden = isBranchHidden;

            mWriteConversationPanel.SetMergeRequestStatus(mergeRequestStatus);
        }

        /// <summary>
        /// Disposes every current comment panel before the write panel; the panel is not meant to
        /// be used afterwards.
        /// </summary>
        internal void Dispose()
        {
            DisposeComments();
            mWriteConversationPanel.Dispose();
        }

        /// <summary>
        /// Replaces the displayed comments with the given ones, in four groups in fixed order; a
        /// group with no comments gets neither heading nor panels.
        /// </summary>
        internal void SetComments(
            IEnumerable<ConversationComment> comments,
            ResolvedUser currentUser)
        {
            // Disposes and removes the previous panels so repeated calls don't stack duplicates or
            // leave their handlers attached.
            DisposeComments();

            // Chosen across all comments rather than per group, so the unhide-branch flag follows
            // that one comment in whichever group it lands.
            ConversationComment mostRecentHiddenBranchComment =
                CommentClassifier.GetMostRecentHiddenBranchComment(comments);

            // The first heading actually shown gets the default bottom margin, and every heading
            // after it gets 20 above and 5 below; for example, with no comments from today, the
            // yesterday heading takes the default margin.
            Thickness marginTop = AppUiFramework.ControlBuilder.Margin.DefaultBottom;

            IEnumerable<ConversationComment> todayComments = CommentClassifier.GetTodayComments(comments);
            if (todayComments.Any())
            {
                TextBlock todayTextBlock = CreateTitleTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentTimelineToday));

                todayTextBlock.Margin = marginTop;
                marginTop = new Thickness(0, 20, 0, 5);

                mCommentsPanel.Children.Add(todayTextBlock);

                AddComments(todayComments, currentUser, mostRecentHiddenBranchComment);
            }

            IEnumerable<ConversationComment> yesterdayComments = CommentClassifier.GetYesterdayComments(comments);
            if (yesterdayComments.Any())
            {
                TextBlock yesterdayTextBlock = CreateTitleTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentTimelineYesterday));

                yesterdayTextBlock.Margin = marginTop;
                marginTop = new Thickness(0, 20, 0, 5);

                mCommentsPanel.Children.Add(yesterdayTextBlock);

                AddComments(yesterdayComments, currentUser, mostRecentHiddenBranchComment);
            }

            IEnumerable<ConversationComment> lastWeekComments = CommentClassifier.GetLastWeekComments(comments);
            if (lastWeekComments.Any())
            {
                TextBlock lastWeekTextBlock = CreateTitleTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentTimelineLastWeek));

                lastWeekTextBlock.Margin = marginTop;
                marginTop = new Thickness(0, 20, 0, 5);

                mCommentsPanel.Children.Add(lastWeekTextBlock);

                AddComments(lastWeekComments, currentUser, mostRecentHiddenBranchComment);
            }

            IEnumerable<ConversationComment> moreThanAWeekAgoComments =
                CommentClassifier.GetMoreThanAWeekAgoComments(comments);
            // Last group, so marginTop isn't advanced after it.
            if (moreThanAWeekAgoComments.Any())
            {
                TextBlock moreThanAWeekAgoTextBlock = CreateTitleTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentTimelineMoreThanAWeekAgo));

                moreThanAWeekAgoTextBlock.Margin = marginTop;

                mCommentsPanel.Children.Add(moreThanAWeekAgoTextBlock);

                AddComments(moreThanAWeekAgoComments, currentUser, mostRecentHiddenBranchComment);
            }
        }

        /// <summary>
        /// Only file-change panels show item paths; headings and other panels fail the cast and are
        /// skipped.
        /// </summary>
        public void RedrawItemPaths()
        {
            foreach (Control child in mCommentsPanel.Children)
            {
                FileChangeCommentPanel fileChangeCommentPanel = child as FileChangeCommentPanel;
                fileChangeCommentPanel?.RedrawItemPaths();
            }
        }

        /// <summary>
        /// Each child is tried against the three panel types that need disposing; headings match
        /// none and are only removed by the Clear below.
        /// </summary>
        void DisposeComments()
        {
            foreach (Control child in mCommentsPanel.Children)
            {
                TimelineCommentPanel timelineCommentPanel = child as TimelineCommentPanel;
                timelineCommentPanel?.Dispose();

                FileChangeCommentPanel fileChangeCommentPanel = child as FileChangeCommentPanel;
                fileChangeCommentPanel?.Dispose();

                ConversationCommentPanel conversationCommentPanel = child as ConversationCommentPanel;
                conversationCommentPanel?.Dispose();
            }

            mCommentsPanel.Children.Clear();
        }

        /// <summary>
        /// Appends one panel per comment, in the order the enumerable yields them, after the
        /// group's heading.
        /// </summary>
        void AddComments(
            IEnumerable<ConversationComment> comments,
            ResolvedUser currentUser,
            ConversationComment mostRecentHiddenBranchComment)
        {
            foreach (ConversationComment comment in comments)
            {
                // The unhide flag is true only for the most recent hidden-branch comment, and only
                // if the last SetMergeInfo call reported the branch hidden.
                Panel commentPanel = BuildCommentPanel(
                    comment,
                    currentUser,
                    mRepSpec,
                    mConversationDetailsPanelOperations,
                    mLaunchDiffs,
                    mNavigate,
                    mUsersProvider,
                    mMergeDestinationBranchName,
                    comment == mostRecentHiddenBranchComment && mIsBranchHidden);

                // The left margin indents comment panels relative to their group heading.
                commentPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

                mCommentsPanel.Children.Add(commentPanel);
            }
        }

        /// <summary>
        /// Group headings use the H3 class, made semibold.
        /// </summary>
        static TextBlock CreateTitleTextBlock(string title)
        {
            TextBlock result = TextBlocksControlBuilder.CreateTextBlock(title);
            TextBlocksControlBuilder.AddH3Class(result);
            result.FontWeight = FontWeight.SemiBold;
            return result;
        }

        /// <summary>
        /// Maps the comment type to a panel: timeline and status events get a TimelineCommentPanel,
        /// which alone receives launchDiffs, the destination branch name and the unhide flag;
        /// file-change comments get a FileChangeCommentPanel, which alone receives navigate;
        /// created comments and replies get a ConversationCommentPanel. Any other type yields null.
        /// </summary>
        static Panel BuildCommentPanel(
            ConversationComment comment,
            ResolvedUser currentUser,
            RepositorySpec repSpec,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            TimelineCommentPanel.ILaunchDiffs launchDiffs,
            FileChangeCommentPanel.INavigate navigate,
            RichTextBoxControls.UsersCompletionPopup.IDataProvider usersProvider,
            string mergeDestinationBranchName,
            bool bShowUnhideBranchButton)
        {
            switch (comment.CommentType)
            {
                case ConversationComment.Type.TimelineAddedSelector:
                case ConversationComment.Type.TimelineChangedSelector:
                case ConversationComment.Type.TimelineChangeStatus:
                case ConversationComment.Type.TimelineCheckinInTask:
                case ConversationComment.Type.TimelineCheckoutTask:
                case ConversationComment.Type.TimelineClosed:
                case ConversationComment.Type.TimelineCreated:
                case ConversationComment.Type.TimelineReopened:
                case ConversationComment.Type.TimelineMerged:
                case ConversationComment.Type.ReportedBy:
                case ConversationComment.Type.TimelineAddedLabel:
                case ConversationComment.Type.TimelineRemovedLabel:
                case ConversationComment.Type.TimelineRenamedBranch:
                case ConversationComment.Type.TimelineRemovedBranch:
                case ConversationComment.Type.TimelineAutomaticMerge:
                case ConversationComment.Type.TimelineValidate:
                case ConversationComment.Type.TimelineHideSourceBranch:
                case ConversationComment.Type.RenamedTitle:
                case ConversationComment.Type.RequestedChangeFromYourself:
                case ConversationComment.Type.RequestedChangeFromOthers:
                case ConversationComment.Type.RequestedReviewFromOthers:
                case ConversationComment.Type.ReviewAccepted:
                case ConversationComment.Type.ReviewRejected:
                case ConversationComment.Type.ReviewPending:
                case ConversationComment.Type.Ready:
                case ConversationComment.Type.NotReady:
                case ConversationComment.Type.Open:
                case ConversationComment.Type.Blocked:
                case ConversationComment.Type.Closed:
                case ConversationComment.Type.Reopened:
                case ConversationComment.Type.Merged:
                case ConversationComment.Type.ShowBranch:
                case ConversationComment.Type.HideBranch:
                case ConversationComment.Type.ChangedDestination:
                    return new TimelineCommentPanel(
                        repSpec,
                        comment,
                        currentUser,
                        conversationDetailsPanelOperations,
                        launchDiffs,
                        usersProvider,
                        mergeDestinationBranchName,
                        bShowUnhideBranchButton);
                case ConversationComment.Type.FileChangeAdded:
                case ConversationComment.Type.FileChangeChanged:
                case ConversationComment.Type.FileChangeDeleted:
                    return new FileChangeCommentPanel(
                        comment, currentUser, repSpec, conversationDetailsPanelOperations, navigate, usersProvider);
                case ConversationComment.Type.ConversationCreated:
                case ConversationComment.Type.ReplyCreated:
                    return new ConversationCommentPanel(
                        comment, currentUser, conversationDetailsPanelOperations, usersProvider);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Runs once from the constructor, so mWriteConversationPanel and mCommentsPanel exist
        /// before SetMergeInfo, SetComments or Dispose use them.
        /// </summary>
        void BuildComponents(
            MergeRequestStatus mergeRequestStatus,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            RichTextBoxControls.UsersCompletionPopup.IDataProvider usersProvider)
        {
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.MergeRequestCommentBorder);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.OverlaysAndSeparatorsCommentBorder);
            BorderThickness = new Thickness(1);

            StackPanel panelMainStack = new StackPanel();
            panelMainStack.Margin = new Thickness(20);

            mWriteConversationPanel = new WriteConversationPanel(
                mergeRequestStatus,
                conversationDetailsPanelOperations,
                usersProvider);

            mCommentsPanel = new StackPanel();
            // 20 units of spacing separate every heading and panel in the stack, on top of each
            // heading's own margin.
            mCommentsPanel.Spacing = 20;

            panelMainStack.Children.Add(mWriteConversationPanel);
            panelMainStack.Children.Add(mCommentsPanel);

            Child = panelMainStack;
        }

        /// <summary>
        /// Default to false and null until SetMergeInfo is called, and are read only when
        /// SetComments builds panels.
        /// </summary>
        bool mIsBranchHidden;
        string mMergeDestinationBranchName;

        WriteConversationPanel mWriteConversationPanel;

        StackPanel mCommentsPanel;

        readonly RepositorySpec mRepSpec;
        readonly IConversationDetailsPanelOperations mConversationDetailsPanelOperations;
        readonly TimelineCommentPanel.ILaunchDiffs mLaunchDiffs;
        readonly FileChangeCommentPanel.INavigate mNavigate;
        readonly RichTextBoxControls.UsersCompletionPopup.IDataProvider mUsersProvider;
    }
}
