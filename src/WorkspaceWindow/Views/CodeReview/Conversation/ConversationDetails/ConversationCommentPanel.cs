/*
 * Lays out one conversation comment as a two-column grid with four auto-height rows. The first
 * column holds a 32-pixel avatar. The second column holds, in order, the header (owner name,
 * relative time and actions button), the editable comment body, an optional replies expander and
 * an optional reply box. The actions button gets the body's EnterEditMode as its edit callback and
 * is shown only to the comment's owner. The owner of this panel must call Dispose, which forwards
 * to the child panels that need explicit cleanup.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Theme;
using Codice.Client.Common;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    internal class ConversationCommentPanel : Grid
    {
        internal CommentActionsButton CommentActionsButton { get { return mCommentActionsButton; } }

        internal ConversationCommentPanel(
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            BuildComponents(comment, currentUser, conversationCommentOperations, usersProvider);
        }

        /// <summary>
        /// The reply panel exists only when the comment has text, so it may be null here. The
        /// actions button and the body panel are always created by the constructor.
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
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));

            AvatarImage avatarImage = new AvatarImage()
            {
                UserName = comment.Owner.Name,
                Width = 32,
                Height = 32,
            };

            DockPanel header = new DockPanel();

            TextBlock userTextblock = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            userTextblock.VerticalAlignment = VerticalAlignment.Center;
            userTextblock.Margin = ControlBuilder.Margin.DefaultLeft;
            userTextblock.Inlines.Add(new Run(comment.Owner.Name) { FontWeight = FontWeight.SemiBold });
            // The relative time is lower-cased and given a leading space so it reads on from the
            // bold owner name in the same text block, in a lighter foreground.
            userTextblock.Inlines.Add(new Run(Time.GetTimeAgoString(comment.Info.LocalTimeStamp).ToLower().PrependWhitespace())
            {
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.WindowLightForeground)
            });

            mCommentPanel = new EditableCommentPanel(comment, conversationCommentOperations, usersProvider);
            mCommentPanel.Margin = ControlBuilder.Margin.DefaultLeft;

            // The body panel must be built first because its EnterEditMode method is passed as the
            // edit callback.
            mCommentActionsButton = new CommentActionsButton(comment, conversationCommentOperations, mCommentPanel.EnterEditMode);
            // Compares the current user with the comment's owner. For anyone else the edit and
            // delete menu is still built and disposed, but it stays hidden.
            mCommentActionsButton.IsVisible = currentUser.User.Equals(comment.Info.Owner);

            header.AddChildren(
                null,
                null,
                userTextblock,
                mCommentActionsButton,
                null);

            // This is always constructed but is added to the grid only when there is at least one
            // reply. With no child in row 2, that auto-height row takes no space.
            RepliesExpander repliesExpander = new RepliesExpander(
                comment, currentUser.User, conversationCommentOperations, usersProvider);

            SetColumn(avatarImage, 0);
            SetRow(avatarImage, 0);

            SetColumn(header, 1);
            SetRow(header, 0);

            SetColumn(mCommentPanel, 1);
            SetRow(mCommentPanel, 1);

            SetColumn(repliesExpander, 1);
            SetRow(repliesExpander, 2);

            Children.Add(avatarImage);
            Children.Add(header);
            Children.Add(mCommentPanel);

            if (comment.Replies.Count > 0)
                Children.Add(repliesExpander);

            // When the comment text is null or empty, no reply box is built and mWriteReplyPanel
            // stays null, which Dispose allows for.
            if (!string.IsNullOrEmpty(comment.GetText()))
            {
                mWriteReplyPanel = new WriteReplyPanel(
                    comment,
                    currentUser.Name,
                    conversationCommentOperations,
                    usersProvider);
                SetColumn(mWriteReplyPanel, 1);
                SetRow(mWriteReplyPanel, 3);
                Children.Add(mWriteReplyPanel);
            }
        }

        EditableCommentPanel mCommentPanel;
        CommentActionsButton mCommentActionsButton;
        WriteReplyPanel mWriteReplyPanel;
    }
}
