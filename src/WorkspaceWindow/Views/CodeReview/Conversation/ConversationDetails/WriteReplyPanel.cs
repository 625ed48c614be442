/*
 * Builds a reply box for one conversation comment: a row with the current user's avatar beside a
 * multiline text box, and below it a hidden button row with a validation area, Cancel and Reply.
 * The button row appears when the text area gets focus. Cancel hides it again and empties the box.
 * Reply sends the text with the parent comment's info, and passes ClearView so the comment
 * operations can reset the view afterwards. Text changes enable Reply only while the box is
 * non-empty. Dispose detaches the four handlers and the completion popup. It depends on
 * BuildComponents having created them during construction.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AvaloniaEdit;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Controls.RichTextBox;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    internal class WriteReplyPanel : StackPanel
    {
        internal Button ReplyButton { get { return mReplyButton; } }

        internal RichTextBox TextBox { get { return mTextBox; } }

        /// <summary>
        /// The comment is kept so that each reply can name its parent through mComment.Info.
        /// </summary>
        internal WriteReplyPanel(
            ConversationComment comment,
            string currentUserName,
            IConversationCommentOperations conversationCommentOperations,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            mComment = comment;
            mConversationCommentOperations = conversationCommentOperations;

            BuildComponents(currentUserName, usersProvider);
        }

        /// <summary>
        /// Unsets each handler on the same control it was set on. The focus handler lives on
        /// mTextBox.TextArea, not on mTextBox.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetTextChangedEvent(
                mTextBox, TextBox_TextChanged, mEventsTranslator);
            EventExceptionsCatcher.UnsetGotFocusEvent(
                mTextBox.TextArea, TextBox_GotFocus, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mReplyButton, ReplyButton_Click, mEventsTranslator);

            mUsersCompletionPopup.Dispose();
        }

        void ReplyButton_Click(object sender, RoutedEventArgs e)
        {
            // ClearView is handed over as a callback, so the box is emptied and the buttons are
            // hidden only when the operation invokes it.
            mConversationCommentOperations.AddReplyComment(
                mTextBox.Text,
                mComment.Info,
                mProgressControls,
                ClearView);
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Discards typed text without asking and hides the buttons. Clicking back into the box
            // shows them again.
            ClearView();
        }

        void TextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Whitespace-only text still enables Reply, because only null or empty text fails
            // IsCommentValid.
            mReplyButton.IsEnabled = IsCommentValid(mTextBox);
        }

        void TextBox_GotFocus(object sender, GotFocusEventArgs e)
        {
            // Showing the buttons on focus is the only way they become visible. Focus is tracked
            // on the inner TextArea, which is where the event is set.
            mButtonsPanel.IsVisible = true;
        }

        void ClearView()
        {
            // Shared by Cancel and by the reply callback, so both leave the panel in its starting
            // state: buttons hidden and box empty.
            mButtonsPanel.IsVisible = false;
            mTextBox.Text = string.Empty;
        }

        void BuildComponents(string currentUserName, UsersCompletionPopup.IDataProvider usersProvider)
        {
            Margin = ControlBuilder.Margin.DefaultTop;
            Spacing = 5;

            DockPanel inputPanel = new DockPanel();

            mButtonsPanel = new StackPanel();
            mButtonsPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;
            mButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right; ;
            mButtonsPanel.Spacing = 5;

            // The avatar is 22 by 22 pixels, and its tooltip shows the same user name.
            AvatarImage avatar = new AvatarImage()
            {
                UserName = currentUserName,
                Width = 22,
                Height = 22
            };

            ToolTip.SetTip(avatar, currentUserName);

            mTextBox = ControlBuilder.RichTextBoxes.CreateTextBoxMultiline(
                PlasticLocalization.GetString(PlasticLocalization.Name.WriteReplyDefaultValue));
            // Replies cap at 150 in height, below the 250 of the main comment box, and set no
            // minimum height.
            mTextBox.MaxHeight = CODEREVIEW_REPLY_BOX_MAX_HEIGHT;
            mTextBox.Margin = ControlBuilder.Margin.DefaultLeft;

            EventExceptionsCatcher.SetTextChangedEvent(
                mTextBox, TextBox_TextChanged, mEventsTranslator);
            EventExceptionsCatcher.SetGotFocusEvent(
                mTextBox.TextArea, TextBox_GotFocus, mEventsTranslator);

            mUsersCompletionPopup = UsersCompletionPopup.Install(mTextBox, usersProvider, "@");

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonCancel));

            EventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click, mEventsTranslator);

            mReplyButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonReply));

            EventExceptionsCatcher.SetClickEvent(
                mReplyButton, ReplyButton_Click, mEventsTranslator);

            // Starts disabled because the box starts empty.
            mReplyButton.IsEnabled = false;

            ValidationArea validationArea = new ValidationArea();

            // The progress controls receive the text box and both buttons, so Cancel is included
            // alongside Reply in whatever the operation does with these controls.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[]
                {
                    mTextBox,
                    mCancelButton,
                    mReplyButton
                });

            UniformControlWidth.MakeUniformWidths(mCancelButton, mReplyButton);

            inputPanel.AddChildren(
                null,
                avatar,
                mTextBox);

            // Hidden from the start until TextBox_GotFocus shows the row.
            mButtonsPanel.IsVisible = false;
            mButtonsPanel.Children.Add(validationArea);
            mButtonsPanel.Children.Add(mCancelButton);
            mButtonsPanel.Children.Add(mReplyButton);

            Children.Add(inputPanel);
            Children.Add(mButtonsPanel);
        }

        bool IsCommentValid(RichTextBox commentTextBox)
        {
            return !string.IsNullOrEmpty(commentTextBox.Text);
        }

        StackPanel mButtonsPanel;
        RichTextBox mTextBox;

        ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        UsersCompletionPopup mUsersCompletionPopup;

        Button mCancelButton;
        Button mReplyButton;
        IProgressControls mProgressControls;

        /// <summary>
        /// Both are set once in the constructor and never replaced.
        /// </summary>
        readonly ConversationComment mComment;
        readonly IConversationCommentOperations mConversationCommentOperations;

        const double CODEREVIEW_REPLY_BOX_MAX_HEIGHT = 150;
    }
}
