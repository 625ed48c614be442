/*
 * Shows a code review conversation as a bordered box, with a compose area on top and, below it,
 * comments grouped under date headings. SetComments disposes the previous comment controls and
 * then adds, for each date group that has comments, a heading followed by one panel per comment.
 * The panel type depends on the comment's type. The repository spec, comment operations,
 * navigation callback and user data provider given to the constructor are passed on to each
 * comment panel it builds. Dispose releases the comment panels and then the compose panel.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    internal class ConversationDetailsPanel : Border
    {
        /// <summary>
        /// Holds both the date headings and the comment panels, and its children are replaced on
        /// every SetComments call.
        /// </summary>
        internal StackPanel CommentsPanel
        {
            get { return mCommentsPanel; }
        }

        internal ConversationDetailsPanel(
            RepositorySpec repSpec,
            IConversationCommentOperations conversationCommentOperations,
            FileChangeCommentPanel.INavigate navigate,
            IDataProvider usersProvider)
        {
            mRepSpec = repSpec;
            mConversationCommentOperations = conversationCommentOperations;
            mNavigate = navigate;
            mUsersProvider = usersProvider;

            BuildComponents(conversationCommentOperations, usersProvider);
        }

        /// <summary>
        /// Comment panels are disposed and removed first, then the compose panel created in
        /// BuildComponents is disposed.
        /// </summary>
        internal void Dispose()
        {
            DisposeComments();
            mWriteConversationPanel.Dispose();
        }

        internal void SetComments(
            IEnumerable<ConversationComment> comments,
            ResolvedUser currentUser)
        {
            // Clearing first means repeated calls replace the list rather than appending to it,
            // and each old panel is disposed before it is dropped.
            DisposeComments();

            // Only the first heading added gets the default bottom margin, and every later heading
            // gets 20 above and 5 below to separate it from the previous group. For example, with
            // no comments today, the Yesterday heading still takes the default margin, because
            // currentMargin changes only after a heading has been added.
            Thickness currentMargin = ControlBuilder.Margin.DefaultBottom;

            // Each group is filtered from the same input by CommentClassifier, so headings always
            // appear in the fixed order today, yesterday, last week, older.
            IEnumerable<ConversationComment> todayComments =
                CommentClassifier.GetTodayComments(comments);

            if (todayComments.Any())
            {
                TextBlock lblToday = CreateTitleTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Today));
                lblToday.Margin = currentMargin;

                currentMargin = new Thickness(0d, 20d, 0d, 5d);

                mCommentsPanel.Children.Add(lblToday);

                AddComments(todayComments, currentUser);
            }

            IEnumerable<ConversationComment> yesterdayComments =
                CommentClassifier.GetYesterdayComments(comments);

            if (yesterdayComments.Any())
            {
                TextBlock lblYesterday = CreateTitleTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Yesterday));
                lblYesterday.Margin = currentMargin;

                currentMargin = new Thickness(0d, 20d, 0d, 5d);

                mCommentsPanel.Children.Add(lblYesterday);

                AddComments(yesterdayComments, currentUser);
            }

            IEnumerable<ConversationComment> lastWeekComments =
                CommentClassifier.GetLastWeekComments(comments);

            if (lastWeekComments.Any())
            {
                TextBlock lblLastWeek = CreateTitleTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LastWeek));
                lblLastWeek.Margin = currentMargin;

                currentMargin = new Thickness(0d, 20d, 0d, 5d);

                mCommentsPanel.Children.Add(lblLastWeek);

                AddComments(lastWeekComments, currentUser);
            }

            IEnumerable<ConversationComment> moreThanAWeekAgoComments =
                CommentClassifier.GetMoreThanAWeekAgoComments(comments);

            // The last group does not update currentMargin because no heading follows it.
            if (moreThanAWeekAgoComments.Any())
            {
                TextBlock lblMoreThanAWeekAgo = CreateTitleTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MoreThanAWeek));
                lblMoreThanAWeekAgo.Margin = currentMargin;

                mCommentsPanel.Children.Add(lblMoreThanAWeekAgo);

                AddComments(moreThanAWeekAgoComments, currentUser);
            }
        }

        /// <summary>
        /// Only file-change comment panels are asked to redraw, while headings and the other panel
        /// kinds are skipped.
        /// </summary>
        public void RedrawItemPaths()
        {
            foreach (Control childControl in mCommentsPanel.Children)
            {
                if (!(childControl is FileChangeCommentPanel fileChangeCommentPanel))
                    continue;

                fileChangeCommentPanel.RedrawItemPaths();
            }
        }

        /// <summary>
        /// Each child is tested against all three disposable panel types, and heading text blocks
        /// match none of them, so they are only removed by the Clear below.
        /// </summary>
        void DisposeComments()
        {
            foreach (Control child in mCommentsPanel.Children)
            {
                if (child is TimelineCommentPanel timelineCommentPanel)
                    timelineCommentPanel.Dispose();

                if (child is FileChangeCommentPanel fileChangeCommentPanel)
                    fileChangeCommentPanel.Dispose();

                if (child is ConversationCommentPanel conversationCommentPanel)
                    conversationCommentPanel.Dispose();
            }

            mCommentsPanel.Children.Clear();
        }

        /// <summary>
        /// Panels are appended after the heading already added by SetComments, each with the
        /// default left margin so it sits indented under its heading.
        /// </summary>
        void AddComments(
            IEnumerable<ConversationComment> comments, ResolvedUser currentUser)
        {
            foreach (ConversationComment comment in comments)
            {
                Panel commentPanel = BuildCommentPanel(comment, currentUser,
                    mRepSpec, mConversationCommentOperations, mNavigate, mUsersProvider);
                commentPanel.Margin = ControlBuilder.Margin.DefaultLeft;

                mCommentsPanel.Children.Add(commentPanel);
            }
        }

        static TextBlock CreateTitleTextBlock(string title)
        {
            TextBlock result = ControlBuilder.TextBlocks.CreateTextBlock(title);
            ControlBuilder.TextBlocks.AddH3Class(result);
            result.FontWeight = FontWeight.SemiBold;
            return result;
        }

        /// <summary>
        /// Review state changes map to a timeline panel, plain and job comments map to a
        /// conversation panel, and added, changed or removed file comments map to a file-change
        /// panel. Only the file-change panel also receives the repository spec and the navigation
        /// callback. Any other comment type falls through to null.
        /// </summary>
        static Panel BuildCommentPanel(
            ConversationComment comment,
            ResolvedUser currentUser,
            RepositorySpec repSpec,
            IConversationCommentOperations conversationCommentOperations,
            FileChangeCommentPanel.INavigate navigate,
            IDataProvider usersProvider)
        {
            switch(comment.CommentType)
            {
                case ConversationComment.Type.ReviewApproved:
                case ConversationComment.Type.ReviewRejected:
                case ConversationComment.Type.ReviewUpdated:
                case ConversationComment.Type.ReviewStarted:
                    return new TimelineCommentPanel(
                        comment, currentUser,
                        conversationCommentOperations, usersProvider);
                case ConversationComment.Type.Comment:
                case ConversationComment.Type.JobComment:
                    return new ConversationCommentPanel(
                        comment, currentUser,
                        conversationCommentOperations, usersProvider);
                case ConversationComment.Type.FileAddedComment:
                case ConversationComment.Type.FileChangedComment:
                case ConversationComment.Type.FileRemovedComment:
                    return new FileChangeCommentPanel(
                        comment, currentUser, repSpec,
                        conversationCommentOperations, navigate, usersProvider);
            }

            return null;
        }

        /// <summary>
        /// Must run before SetComments or Dispose, since it creates mCommentsPanel and
        /// mWriteConversationPanel, which is why the constructor calls it.
        /// </summary>
        void BuildComponents(
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Default);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.ConversationDetailsPanelBorder);
            BorderThickness = new Thickness(1);

            // Inner stack padded by 20 that puts the compose panel above the comments stack, with
            // comment entries spaced 20 apart.
            StackPanel detailsPanel = new StackPanel();
            detailsPanel.Margin = new Thickness(20);

            mWriteConversationPanel = new WriteConversationPanel(
                conversationCommentOperations, usersProvider);

            mCommentsPanel = new StackPanel();
            mCommentsPanel.Spacing = 20;

            detailsPanel.Children.Add(mWriteConversationPanel);
            detailsPanel.Children.Add(mCommentsPanel);

            Child = detailsPanel;
        }

        /// <summary>
        /// Created once in BuildComponents and reused, with only its children rebuilt.
        /// </summary>
        StackPanel mCommentsPanel;

        WriteConversationPanel mWriteConversationPanel;

        readonly RepositorySpec mRepSpec;
        readonly IConversationCommentOperations mConversationCommentOperations;
        readonly FileChangeCommentPanel.INavigate mNavigate;
        readonly IDataProvider mUsersProvider;
    }
}
