/*
 * Builds a stacked panel with a multiline comment box above a right-aligned row that holds a
 * validation area and a primary Comment button. Each text change enables or disables the button. A
 * click hands the text, the progress controls and ClearComment to the injected comment operations.
 * Dispose detaches both handlers and the users completion popup. BuildComponents runs in the
 * constructor and creates every control that the handlers and Dispose touch, so none of them may
 * run before construction ends.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using AvaloniaEdit;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Controls.RichTextBox;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    internal class WriteConversationPanel : StackPanel
    {
        internal Button CommentButton { get { return mCommentButton; } }

        internal TextEditor CommentTextBox { get { return mCommentTextBox; } }

        internal WriteConversationPanel(
            IConversationCommentOperations conversationCommentOperations,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            mConversationCommentOperations = conversationCommentOperations;

            BuildComponents(usersProvider);
        }

        /// <summary>
        /// Unsets both handlers through the same translator they were set with, then disposes the
        /// popup. It relies on BuildComponents having assigned every field it uses.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetTextChangedEvent(
                mCommentTextBox, TextBox_TextChanged, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mCommentButton, CommentButton_Click, mEventsTranslator);

            mUsersCompletionPopup.Dispose();
        }

        void TextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Only null or empty text disables the button. Whitespace counts as valid, so a box
            // holding "  " enables it.
            mCommentButton.IsEnabled = IsCommentValid();
        }

        void CommentButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // ClearComment is passed as a callback, so the comment operations decide when the box
            // is emptied. This handler never clears the box itself.
            mConversationCommentOperations.AddComment(
                mCommentTextBox.Text, mProgressControls,
                ClearComment);
        }

        void ClearComment()
        {
            mCommentTextBox.Text = string.Empty;
        }

        void BuildComponents(UsersCompletionPopup.IDataProvider usersProvider)
        {
            Spacing = 5;

            DockPanel inputPanel = new DockPanel();

            mCommentTextBox = ControlBuilder.RichTextBoxes.CreateTextBoxMultiline(
                PlasticLocalization.GetString(PlasticLocalization.Name.WriteConversationDefaultValue));
            // The box height stays between 64 and 250.
            mCommentTextBox.MaxHeight = CODEREVIEW_COMMENT_BOX_MAX_HEIGHT;
            mCommentTextBox.MinHeight = CODEREVIEW_COMMENT_BOX_MIN_HEIGHT;

            EventExceptionsCatcher.SetTextChangedEvent(
                mCommentTextBox, TextBox_TextChanged, mEventsTranslator);

            // Attaches the users completion popup to the comment box with "@" as its argument.
            // Dispose must release it.
            mUsersCompletionPopup = UsersCompletionPopup.Install(
                mCommentTextBox, usersProvider, "@");

            inputPanel.AddChildren(
                null,
                null,
                mCommentTextBox);

            StackPanel buttonsPanel = new StackPanel();
            buttonsPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;
            buttonsPanel.HorizontalAlignment = HorizontalAlignment.Right; ;

            mCommentButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.WriteConversationCommentButton));

            EventExceptionsCatcher.SetClickEvent(
                mCommentButton, CommentButton_Click, mEventsTranslator);

            // Starts disabled because the box starts empty, and only TextBox_TextChanged can
            // enable it.
            mCommentButton.IsEnabled = false;
            mCommentButton.Margin = ControlBuilder.Margin.DefaultLeft;

            ValidationArea validationArea = new ValidationArea();

            // Gives the progress controls the validation area's progress bar and label, together
            // with the comment box and the button, as the controls the comment operation works
            // with.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[]
                {
                    mCommentTextBox,
                    mCommentButton
                });

            buttonsPanel.Children.Add(validationArea);
            buttonsPanel.Children.Add(mCommentButton);

            Children.Add(inputPanel);
            Children.Add(buttonsPanel);
        }

        /// <summary>
        /// Uses the same null-or-empty rule as the reply panel, so any non-empty text, including
        /// spaces, is valid.
        /// </summary>
        bool IsCommentValid()
        {
            return !string.IsNullOrEmpty(mCommentTextBox.Text);
        }

        Button mCommentButton;
        TextEditor mCommentTextBox;

        /// <summary>
        /// One translator instance serves every Set and Unset call, so Dispose can remove the
        /// handlers registered through it.
        /// </summary>
        ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        UsersCompletionPopup mUsersCompletionPopup;
        IProgressControls mProgressControls;

        readonly IConversationCommentOperations mConversationCommentOperations;

        const double CODEREVIEW_COMMENT_BOX_MAX_HEIGHT = 250;
        const double CODEREVIEW_COMMENT_BOX_MIN_HEIGHT = 64;
    }
}
