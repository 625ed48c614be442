/*
 * Builds the collapsible block under a conversation comment that lists all of its replies. The
 * constructor calls BuildComponents once. That method flattens the whole reply tree depth-first,
 * sorts the result by local timestamp and adds one grid per reply to a StackPanel, which becomes
 * the expander's content. Each reply grid pairs an avatar and a header line (author, relative
 * time, actions button) with an EditableCommentPanel. The actions button's edit action opens that
 * panel's edit mode. Expanding and collapsing switch the header between the "hide" and "show"
 * texts.
 */
using System;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.CM.Common;

using AppUiFramework.Controls;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using Time = Codice.Client.Common.Time;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;
using PlasticGui.WorkspaceWindow.CodeReview;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    /// <summary>
    /// Expander whose header text tracks its own expanded state and the number of direct replies of
    /// the comment it was built for.
    /// </summary>
    internal class RepliesExpander : Expander
    {
        /// <summary>
        /// Yields null if Content is ever replaced by something other than a StackPanel;
        /// BuildComponents assigns a StackPanel.
        /// </summary>
        internal StackPanel RepliesPanel { get { return Content as StackPanel; } }

        internal RepliesExpander(
            ConversationComment comment,
            SEID currentSeid,
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            // Kept so the expand and collapse overrides can rebuild the header text from the
            // comment's current reply count.
            mComment = comment;

            BuildComponents(
                comment,
                currentSeid,
                conversationCommentOperations,
                usersProvider);
        }

        internal void Dispose()
        {
            mCommentPanel?.Dispose();
            mCommentActionsButton.Dispose();
        }

        /// <summary>
        /// The header is replaced before the base call, so it already reads "hide" by the time base
        /// handling runs.
        /// </summary>
        protected override void OnExpanded(RoutedEventArgs eventArgs)
        {
            Header = GetExpandedHeader(mComment);
            base.OnExpanded(eventArgs);
        }

        protected override void OnCollapsed(RoutedEventArgs eventArgs)
        {
            Header = GetCollapsedHeader(mComment);
            base.OnCollapsed(eventArgs);
        }

        void BuildComponents(
            ConversationComment comment,
            SEID currentSeid,
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            ExpanderProperties.SetContentBackground(this, null);
            Expanders.AddLinkClass(this);
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            // Starts expanded, which is why the header set next is the expanded ("hide") variant
            // rather than the collapsed one.
            IsExpanded = true;

            Header = GetExpandedHeader(comment);

            StackPanel panel = new StackPanel()
            {
                Spacing = 5,
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop
            };

            // Example: reply A (10:00) with sub-reply B (10:05), and reply C (10:02);
            // GetAllReplies yields A, B, C and the ordering gives A, C, B, so nesting is lost in
            // favour of one chronological list. OrderBy keeps the tree order for equal timestamps.
            foreach (var reply in GetAllReplies(comment.Replies).OrderBy(
                item => item.Info.LocalTimeStamp))
            {
                panel.Children.Add(
                    BuildReplyPanel(
                        reply,
                        currentSeid,
                        conversationCommentOperations,
                        usersProvider));
            }

            Content = panel;
        }

        /// <summary>
        /// Pre-order walk: each reply comes before its own sub-replies. Recursion depth equals
        /// nesting depth, and an empty list yields nothing.
        /// </summary>
        static System.Collections.Generic.IEnumerable<ConversationComment> GetAllReplies(
            System.Collections.Generic.List<ConversationComment> replies)
        {
            foreach (ConversationComment reply in replies)
            {
                yield return reply;

                foreach (ConversationComment subReply in GetAllReplies(reply.Replies))
                {
                    yield return subReply;
                }
            }
        }

        static object GetExpandedHeader(ConversationComment comment)
        {
            // Counts only direct replies, not nested ones; exactly one picks the singular text,
            // any other count, 0 included, the plural text with the number filled in.
            if (comment.Replies.Count == 1)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConversationExpanderHideReply);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ConversationExpanderHideReplies,
                comment.Replies.Count);
        }

        static object GetCollapsedHeader(ConversationComment comment)
        {
            if (comment.Replies.Count == 1)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConversationExpanderShowReply);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ConversationExpanderShowReplies,
                comment.Replies.Count);
        }

        Panel BuildReplyPanel(
            ConversationComment reply,
            SEID currentSeid,
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            // Column 0 sizes to the avatar and column 1 takes the remaining width; row 0 holds the
            // header line, row 1 the reply text under it.
            Grid panel = new Grid();
            panel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            panel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            panel.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            panel.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));

            AvatarImage avatar = new AvatarImage()
            {
                UserName = reply.Owner.Name,
                Width = 22,
                Height = 22
            };

            DockPanel headerPanel = new DockPanel();

            TextBlock textBlock = TextBlocks.CreateSelectableTextBlock();
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            textBlock.Inlines.Add(new Avalonia.Controls.Documents.Run(reply.Owner.Name)
            {
                FontWeight = Avalonia.Media.FontWeight.SemiBold
            });
            // The relative time is lowercased and given a leading space so it reads on the same
            // line right after the author name, in the dimmed text brush.
            textBlock.Inlines.Add(new Avalonia.Controls.Documents.Run(Time
                .GetTimeAgoString(reply.Info.LocalTimeStamp).ToLower().PrependWhitespace())
            {
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Text_Disabled)
            });

            mCommentPanel = new EditableCommentPanel(
                reply,
                conversationCommentOperations,
                usersProvider)
            {
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft
            };

            // Edit is routed to this reply's EnterEditMode, and the button shows only when the
            // current user's SEID equals the reply owner.
            mCommentActionsButton = new CommentActionsButton(
                reply, 
                conversationCommentOperations,
                mCommentPanel.EnterEditMode)
                {
                    IsVisible = currentSeid.Equals(reply.Info.Owner)
                };

            // The text block and actions button take the third and fourth positions; the other
            // positions are passed null.
            headerPanel.AddChildren(
                null, null,
                textBlock,
                mCommentActionsButton,
                null);

            Grid.SetColumn(avatar, 0);
            Grid.SetRow(avatar, 0);
            Grid.SetColumn(headerPanel, 1);
            Grid.SetRow(headerPanel, 0);
            Grid.SetColumn(mCommentPanel, 1);
            Grid.SetRow(mCommentPanel, 1);

            panel.Children.Add(avatar);
            panel.Children.Add(headerPanel);
            panel.Children.Add(mCommentPanel);

            return panel;
        }

        /// <summary>
        /// Reassigned for every reply built, so after construction they refer to the controls of
        /// the last reply in the sorted order.
        /// </summary>
        EditableCommentPanel mCommentPanel;
        CommentActionsButton mCommentActionsButton;
        ConversationComment mComment;
    }
}
