/*
 * Shows the replies under a conversation comment as a collapsible section. It starts expanded, and
 * its header text switches between hide and show wording as it expands or collapses. On
 * construction, every nested reply is flattened and sorted by local timestamp, and each one gets a
 * two-row grid. The grid holds an avatar, a name-and-age header with an actions button, and an
 * editable comment panel. Call Dispose to release the comment panel and actions button held in the
 * fields.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common;
using Codice.CM.Common;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    internal class RepliesExpander : Expander
    {
        /// <summary>
        /// Returns null if Content has been replaced by anything other than a StackPanel.
        /// </summary>
        internal StackPanel RepliesPanel { get { return Content as StackPanel; } }

        internal RepliesExpander(
            ConversationComment comment,
            SEID currentSeid,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            IDataProvider usersProvider)
        {
            // Assigned before building so the header methods and the expand and collapse
            // overrides, which read it, have the comment.
            mComment = comment;
            BuildComponents(comment, currentSeid, conversationDetailsPanelOperations, usersProvider);
        }

        internal void Dispose()
        {
            if (mCommentPanel != null)
                mCommentPanel.Dispose();

            mCommentActionsButton.Dispose();
        }

        /// <summary>
        /// Refreshes the header from the stored comment on each expand, so the label offers to hide
        /// the replies.
        /// </summary>
        protected override void OnExpanded(RoutedEventArgs e)
        {
            Header = GetExpandedHeader(mComment);
            base.OnExpanded(e);
        }

        protected override void OnCollapsed(RoutedEventArgs e)
        {
            Header = GetCollapsedHeader(mComment);
            base.OnCollapsed(e);
        }

        void BuildComponents(
            ConversationComment comment,
            SEID currentSeid,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            IDataProvider usersProvider)
        {
            // IsExpanded is set to true here, and the expanded header is chosen to match that
            // starting state.
            ExpanderProperties.SetContentBackground(this,null);
            Expanders.AddLinkClass(this);
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            IsExpanded = true;
            Header = GetExpandedHeader(comment);

            StackPanel panel = new StackPanel();
            panel.Spacing = 5;
            panel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            // GetAllReplies yields a pre-order walk. For A with replies B (reply C) and D, it
            // gives A, B, C, D. OrderBy then arranges them by local timestamp, keeping that walk
            // order when timestamps tie.
            List<ConversationComment> replies = GetAllReplies(comment.Replies).OrderBy(item => item.Info.LocalTimeStamp).ToList();

            foreach (ConversationComment reply in replies)
                panel.Children.Add(BuildReplyPanel(reply, currentSeid, conversationDetailsPanelOperations, usersProvider));

            Content = panel;
        }

        /// <summary>
        /// Recurses depth-first, yielding each reply before its own replies. A reply with an empty
        /// Replies list ends that branch.
        /// </summary>
        static IEnumerable<ConversationComment> GetAllReplies(List<ConversationComment> replies)
        {
            foreach (ConversationComment reply in replies)
            {
                yield return reply;
                foreach (ConversationComment subReply in GetAllReplies(reply.Replies))
                    yield return subReply;
            }
        }

        /// <summary>
        /// Counts only the comment's direct replies, not the nested ones shown in the panel. One
        /// reply gets the singular string, and any other count, zero included, gets the format
        /// string.
        /// </summary>
        static object GetExpandedHeader(
            ConversationComment comment)
        {
            if (comment.Replies.Count == 1)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ConvDetailsHideReply);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ConvDetailsHideRepliesFormat, comment.Replies.Count);
        }

        static object GetCollapsedHeader(
            ConversationComment comment)
        {
            if (comment.Replies.Count == 1)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ConvDetailsShowReply);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ConvDetailsShowRepliesFormat, comment.Replies.Count);
        }

        /// <summary>
        /// Lays out a 2x2 grid: an Auto-width column for the avatar and a Star column for the
        /// header (row 0) and comment body (row 1).
        /// </summary>
        Panel BuildReplyPanel(
            ConversationComment reply,
            SEID currentSeid,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            IDataProvider usersProvider)
        {
            Grid replyGrid = new Grid();
            replyGrid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            replyGrid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

            replyGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            replyGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));

            AvatarImage replyAvatar = new AvatarImage()
            {
                UserName = reply.Owner.Name,
                Width = 22,
                Height = 22,
            };

            DockPanel headerPanel = new DockPanel();

            TextBlock nameAndDateTextBlock = TextBlocks.CreateSelectableTextBlock();

            nameAndDateTextBlock.VerticalAlignment = VerticalAlignment.Center;
            nameAndDateTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            nameAndDateTextBlock.Inlines.Add(new Avalonia.Controls.Documents.Run(
                reply.Owner.Name)
            {
                FontWeight = Avalonia.Media.FontWeight.SemiBold
            });

            // Turns the reply's timestamp into relative-age text. It is lowercased and prefixed
            // with whitespace so it sits apart from the semi-bold name in the same text block.
            nameAndDateTextBlock.Inlines.Add(new Avalonia.Controls.Documents.Run(
                Time.GetTimeAgoString(reply.Info.LocalTimeStamp).ToLower().PrependWhitespace())
            {
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Foreground55)
            });

            // Each call replaces the field, so it holds the panel of the most recently built
            // reply.
            mCommentPanel = new EditableCommentPanel(
                reply,
                conversationDetailsPanelOperations,
                usersProvider);
            mCommentPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            // Gets the panel's EnterEditMode as a callback, so choosing edit in the actions button
            // switches this reply's panel into edit mode.
            mCommentActionsButton = new CommentActionsButton(
                reply,
                conversationDetailsPanelOperations,
                mCommentPanel.EnterEditMode);

            // Only the reply's owner sees its actions, decided by comparing the current SEID with
            // the reply's owner.
            mCommentActionsButton.IsVisible = currentSeid.Equals(reply.Info.Owner);

            headerPanel.AddChildren(
                null, null, nameAndDateTextBlock, mCommentActionsButton, null, DockPanelChildrenOrder.Anticlockwise);

            Grid.SetColumn(replyAvatar, 0);
            Grid.SetRow(replyAvatar, 0);

            Grid.SetColumn(headerPanel, 1);
            Grid.SetRow(headerPanel, 0);

            Grid.SetColumn(mCommentPanel, 1);
            Grid.SetRow(mCommentPanel, 1);

            replyGrid.Children.Add(replyAvatar);
            replyGrid.Children.Add(headerPanel);
            replyGrid.Children.Add(mCommentPanel);

            return replyGrid;
        }

        EditableCommentPanel mCommentPanel;
        CommentActionsButton mCommentActionsButton;
        ConversationComment mComment;
    }
}
