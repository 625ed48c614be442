/*
 * Lays out one conversation comment as a two-column grid: a 32×32 avatar on the left, and on the
 * right a header with the owner's name, relative time and an actions button, then the comment
 * body, then optional replies and an optional reply editor, each in its own auto-height row. The
 * actions button receives the body panel's EnterEditMode as a callback, so choosing edit from it
 * swaps the body into its editor. The body, actions button and reply editor are kept in fields so
 * Dispose can release them when ConversationDetailsPanel clears its comments.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

using PlasticLocalization = PlasticGui.PlasticLocalization;
using RichTextBoxControls = AppUiFramework.Controls.RichTextBox;
using TextBlocksControlBuilder = AppUiFramework.ControlBuilder.TextBlocks;
using Theme = AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    internal class ConversationCommentPanel : Grid
    {
        /// <summary>
        /// Exposes the header's actions button; BuildComponents always creates it, so it is
        /// non-null once the constructor has run.
        /// </summary>
        internal CommentActionsButton CommentActionsButton { get { return mCommentActionsButton; } }

        internal ConversationCommentPanel(
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            RichTextBoxControls.UsersCompletionPopup.IDataProvider usersProvider)
        {
            BuildComponents(comment, currentUser, conversationDetailsPanelOperations, usersProvider);
        }

        /// <summary>
        /// mWriteReplyPanel exists only for comments with non-empty text, hence the
        /// null-conditional; the actions button and body panel are created for every comment.
        /// </summary>
        internal void Dispose()
        {
            mWriteReplyPanel?.Dispose();
            mCommentActionsButton.Dispose();
            mCommentPanel.Dispose();
        }

        void BuildComponents(
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            RichTextBoxControls.UsersCompletionPopup.IDataProvider usersProvider)
        {
            // Column 0 sizes to the avatar, and column 1 takes all remaining width, so the header,
            // body, replies and reply editor share the space beside the avatar.
            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });
            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // Four auto-height rows: 0 header, 1 body, 2 replies, 3 reply editor; a row whose
            // control is never added takes no height.
            RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });

            AppUiFramework.Controls.AvatarImage avatarImage = new AppUiFramework.Controls.AvatarImage()
            {
                UserName = comment.Owner.Name,
                Width = 32,
                Height = 32
            };

            DockPanel headerPanel = new DockPanel();

            TextBlock usernameTextBlock = TextBlocksControlBuilder.CreateSelectableTextBlock();
            usernameTextBlock.VerticalAlignment = VerticalAlignment.Center;
            usernameTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            // The name run is semibold, and the relative-time run uses the description foreground;
            // the time is lowercased and passed through PrependWhitespace so it sits apart from
            // the name inside the same text block.
            usernameTextBlock.Inlines.Add(new Run(comment.Owner.Name) { FontWeight = FontWeight.SemiBold });
            usernameTextBlock.Inlines.Add(new Run(
                Time.GetTimeAgoString(comment.Info.LocalTimeStamp).ToLower().PrependWhitespace()) {
                    Foreground = AppUiFramework.Theme.ThemeBrushes.GetBrush(AppUiFramework.Theme.ThemeBrushes.Name.DescriptionTextForeground)});

            // Built before the actions button because the button needs its EnterEditMode method.
            mCommentPanel = new EditableCommentPanel(comment, conversationDetailsPanelOperations, usersProvider);
            mCommentPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            mCommentActionsButton = new CommentActionsButton(
                comment, conversationDetailsPanelOperations, mCommentPanel.EnterEditMode);
            // Edit and other comment actions are offered only when the current user equals the
            // comment's owner; for anyone else the button is hidden but still present and
            // disposed.
            mCommentActionsButton.IsVisible = currentUser.User.Equals(comment.Info.Owner);

            headerPanel.AddChildren(
                null, null, usernameTextBlock, mCommentActionsButton, null);

            // Always constructed, but added to the grid only when the comment has replies.
            RepliesExpander repliesExpander = new RepliesExpander(
                comment, currentUser.User, conversationDetailsPanelOperations, usersProvider);

            Grid.SetColumn(avatarImage, 0);
            Grid.SetRow(avatarImage, 0);

            Grid.SetColumn(headerPanel, 1);
            Grid.SetRow(headerPanel, 0);

            Grid.SetColumn(mCommentPanel, 1);
            Grid.SetRow(mCommentPanel, 1);

            Grid.SetColumn(repliesExpander, 1);
            Grid.SetRow(repliesExpander, 2);

            Children.Add(avatarImage);
            Children.Add(headerPanel);
            Children.Add(mCommentPanel);

            // With zero replies, row 2 stays empty and collapses.
            if (comment.Replies.Count > 0)
                Children.Add(repliesExpander);

            // A reply editor is offered only when the comment has text; otherwise mWriteReplyPanel
            // stays null, which Dispose allows for.
            if (!string.IsNullOrEmpty(comment.GetText()))
            {
                mWriteReplyPanel = new WriteReplyPanel(
                    comment, currentUser.Name, conversationDetailsPanelOperations, usersProvider);

                Grid.SetColumn(mWriteReplyPanel, 1);
                Grid.SetRow(mWriteReplyPanel, 3);

                Children.Add(mWriteReplyPanel);
            }
        }

        EditableCommentPanel mCommentPanel;
        CommentActionsButton mCommentActionsButton;
        WriteReplyPanel mWriteReplyPanel;
    }
}
