/*
 * Reply box under one conversation comment: the current user's avatar beside a multi-line editor
 * with @ completion, plus a row with a validation area, Cancel and Reply that starts hidden.
 * Focusing the editor reveals the row; Cancel, or the callback passed along with a reply, hides it
 * again and empties the editor. Reply sends the editor text and the Info of the comment given at
 * construction to the operations interface, together with the progress controls and ClearView.
 * Dispose unhooks the four handlers and disposes the completion popup.
 */
using System;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Interactivity;

using AvaloniaEdit;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

using AppUiFramework.Controls.RichTextBox;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    internal class WriteReplyPanel : StackPanel
    {
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal Button ReplyButton { get { return mReplyButton; } }
        internal RichTextBox TextBox { get { return mTextBox; } }

        internal WriteReplyPanel(
            ConversationComment comment,
            string currentUserName,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            // Kept so every reply from this panel targets the same comment.
            mComment = comment;
            mConversationDetailsPanelOperations = conversationDetailsPanelOperations;

            BuildComponents(currentUserName, usersProvider);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetTextChangedEvent(mTextBox, TextBox_TextChanged);
            // The focus handler sits on the inner TextArea, not the editor, so it is removed from
            // the same object it was set on.
            mEventExceptionsCatcher.UnsetGotFocusEvent(mTextBox.TextArea, TextBox_GotFocus);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mReplyButton, ReplyButton_Click);
            mUsersCompletionPopup.Dispose();
        }

        void ReplyButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // The comment's Info identifies what is being replied to; ClearView runs only when the
            // operations interface invokes it.
            mConversationDetailsPanelOperations.AddReplyComment(
                mTextBox.Text,
                mComment.Info,
                mProgressControls,
                ClearView);
        }

        void CancelButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Cancel does not reach the operations interface; it only hides the buttons and
            // empties the editor.
            ClearView();
        }

        void TextBox_TextChanged(
            object sender,
            EventArgs e)
        {
            // Null or empty text disables Reply; whitespace-only text enables it.
            mReplyButton.IsEnabled = !string.IsNullOrEmpty(mTextBox.Text);
        }

        void TextBox_GotFocus(
            object sender,
            GotFocusEventArgs e)
        {
            // The row is shown on focus but not hidden on focus loss; only ClearView hides it.
            mButtonsPanel.IsVisible = true;
        }

        void ClearView()
        {
            // Hides the buttons, then empties the text, which covers both cancel and a completed
            // reply.
            mButtonsPanel.IsVisible = false;
            mTextBox.Text = string.Empty;
        }

        void BuildComponents(
            string currentUserName,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            // Top margin and spacing for the panel itself.
            Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            Spacing = 5;

            DockPanel replyContainer = new DockPanel();

            mButtonsPanel = new StackPanel();
            mButtonsPanel.Orientation = Orientation.Horizontal;
            mButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;
            mButtonsPanel.Spacing = 5;

            // A fixed 22 by 22 avatar of the current user, with the name as tooltip.
            AvatarImage reviewerAvatar = new AvatarImage()
            {
                UserName = currentUserName,
                Width = 22,
                Height = 22
            };

            ToolTip.SetTip(reviewerAvatar, currentUserName);

            mTextBox = AppUiFramework.ControlBuilder.RichTextBoxes.CreateTextBoxMultiline(
                PlasticLocalization.GetString(PlasticLocalization.Name.WriteAReply));

            // Capped at 150 in height, with no minimum set.
            mTextBox.MaxHeight = 150;
            mTextBox.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            mEventExceptionsCatcher.SetTextChangedEvent(
                mTextBox,
                TextBox_TextChanged);
            // Focus is observed on the inner TextArea, the part of the editor that takes keyboard
            // focus.
            mEventExceptionsCatcher.SetGotFocusEvent(
                mTextBox.TextArea,
                TextBox_GotFocus);

            // Typing "@" triggers user completion; the instance is kept for Dispose.
            mUsersCompletionPopup = UsersCompletionPopup.Install(
                mTextBox,
                usersProvider,
                "@");

            mCancelButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            mReplyButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConversationReply));
            mEventExceptionsCatcher.SetClickEvent(mReplyButton, ReplyButton_Click);
            // Stays disabled until TextChanged sees non-empty text.
            mReplyButton.IsEnabled = false;

            ValidationArea validationArea = new ValidationArea();
            // The progress controls get the editor and both buttons, alongside the validation
            // area's indicator and label.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                mTextBox,
                mCancelButton,
                mReplyButton);

            // Gives Cancel and Reply the same width.
            UniformControlWidth.MakeUniformWidths(mCancelButton, mReplyButton);

            replyContainer.AddChildren(
                null,
                reviewerAvatar,
                mTextBox);

            // Hidden until the editor gets focus.
            mButtonsPanel.IsVisible = false;
            mButtonsPanel.Children.Add(validationArea);
            mButtonsPanel.Children.Add(mCancelButton);
            mButtonsPanel.Children.Add(mReplyButton);

            Children.Add(replyContainer);
            Children.Add(mButtonsPanel);
        }

        readonly ConversationComment mComment;
        readonly IConversationDetailsPanelOperations mConversationDetailsPanelOperations;

        /// <summary>
        /// Not readonly, because BuildComponents assigns these fields directly instead of through
        /// out parameters from the constructor.
        /// </summary>
        StackPanel mButtonsPanel;

        RichTextBox mTextBox;
        UsersCompletionPopup mUsersCompletionPopup;
        Button mCancelButton;
        Button mReplyButton;

        IProgressControls mProgressControls;
    }
}
