/*
 * Provides an inline comment editor: a multiline rich text box with @-mention completion above a
 * row holding a validation area, Cancel and Save. Save and Cancel only invoke the callbacks passed
 * to the constructor, so the owner decides what happens, and the owner reports progress through
 * ProgressControls, which is wired to the validation area's progress and label and the two
 * buttons. Save is enabled only while the text is non-empty and differs from the value last
 * assigned through Text. Handlers are attached through an exception catcher and detached in
 * Dispose.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AvaloniaEdit;

using AppUiFramework.Exceptions;

using RichTextBoxControls = AppUiFramework.Controls.RichTextBox;
using UniformControlWidth = AppUiFramework.Controls.UniformControlWidth;
using ButtonsControlBuilder = AppUiFramework.ControlBuilder.Buttons;
using RichTextBoxesControlBuilder = AppUiFramework.ControlBuilder.RichTextBoxes;

using PlasticGui;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    internal class EditCommentPanel : StackPanel
    {
        /// <summary>
        /// Assigning Text also sets the baseline for the Save check: after Text = "hi", Save is
        /// off; typing "hi!" turns it on; going back to "hi" or clearing the box turns it off
        /// again.
        /// </summary>
        internal string Text
        {
            get { return mTextBox.Text; }
            set
            {
                // Set before the text box so any TextChanged raised by the assignment already
                // compares against the new baseline.
                mOriginalText = value;
                mTextBox.Text = value;
                OnTextChanged();
            }
        }

        /// <summary>
        /// Lets the owner show progress or validation messages in this panel's button row while its
        /// save runs.
        /// </summary>
        internal IProgressControls ProgressControls { get { return mProgressControls; } }

        internal EditCommentPanel(
            Action saveButtonAction,
            Action cancelButtonAction,
            RichTextBoxControls.UsersCompletionPopup.IDataProvider usersProvider)
        {
            mSaveButtonAction = saveButtonAction;
            mCancelButtonAction = cancelButtonAction;
            BuildComponents(usersProvider);
        }

        /// <summary>
        /// Detaches the three handlers through the same catcher that attached them and disposes the
        /// mention popup installed on the text box.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetTextChangedEvent(mTextBox, TextBox_TextChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveButton_Click);
            mUsersCompletionPopup.Dispose();
        }

        /// <summary>
        /// Focusing is started asynchronously and not awaited, so focus may arrive after this
        /// returns.
        /// </summary>
        internal void FocusTextBox()
        {
            mTextBox.FocusTextAreaAsync();
        }

        void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            mSaveButtonAction();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            mCancelButtonAction();
        }

        void TextBox_TextChanged(object sender, EventArgs e)
        {
            OnTextChanged();
        }

        /// <summary>
        /// Shared by the TextChanged handler and the Text setter, so typing and assignment use one
        /// rule.
        /// </summary>
        void OnTextChanged()
        {
            mSaveButton.IsEnabled = !string.IsNullOrEmpty(mTextBox.Text) && mTextBox.Text != mOriginalText;
        }

        void BuildComponents(
            RichTextBoxControls.UsersCompletionPopup.IDataProvider usersProvider)
        {
            Margin = new Thickness(0, 5, 0, 20);
            Spacing = 5;

            DockPanel textBoxDockPanel = new DockPanel();

            mButtonsPanel = new StackPanel();
            mButtonsPanel.Orientation = Orientation.Horizontal;
            mButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;
            mButtonsPanel.Spacing = 5;

            mTextBox = RichTextBoxesControlBuilder.CreateTextBoxMultiline(
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.CommentEmptyText));

            // Keeps the editor between 64 and 150 units high.
            mTextBox.MinHeight = 64;
            mTextBox.MaxHeight = 150;
            mTextBox.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            mEventExceptionsCatcher.SetTextChangedEvent(mTextBox, TextBox_TextChanged);

            // Mention completion opens on "@" and draws users from usersProvider; the returned
            // popup is kept so Dispose can release it.
            mUsersCompletionPopup = RichTextBoxControls.UsersCompletionPopup.Install(
                mTextBox,
                usersProvider,
                "@");

            mCancelButton = ButtonsControlBuilder.CreateButton(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.CancelButton));
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            mSaveButton = ButtonsControlBuilder.CreatePrimaryButton(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.SaveButton));
            mEventExceptionsCatcher.SetClickEvent(mSaveButton, SaveButton_Click);
            // Starts disabled, and stays so until typing or a Text assignment re-evaluates it.
            mSaveButton.IsEnabled = false;

            // Gives Cancel and Save the same width.
            UniformControlWidth.MakeUniformWidths(new Button[] { mCancelButton, mSaveButton });

            // The text box fills the dock panel, taking the full width above the buttons.
            textBoxDockPanel.AddChildren(
                null,
                null,
                mTextBox,
                null,
                null);

            // The validation area sits left of the buttons, and its progress indicator and label
            // plus both buttons are handed to ProgressControls.
            ValidationArea validationArea = new ValidationArea();
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Button[] { mCancelButton, mSaveButton });

            mButtonsPanel.Children.Add(validationArea);
            mButtonsPanel.Children.Add(mCancelButton);
            mButtonsPanel.Children.Add(mSaveButton);

            Children.Add(textBoxDockPanel);
            Children.Add(mButtonsPanel);
        }

        /// <summary>
        /// One catcher per panel, holding the handlers that Dispose removes.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        StackPanel mButtonsPanel;
        RichTextBoxControls.RichTextBox mTextBox;
        RichTextBoxControls.UsersCompletionPopup mUsersCompletionPopup;

        Button mCancelButton;
        Button mSaveButton;

        string mOriginalText;
        IProgressControls mProgressControls;

        readonly Action mSaveButtonAction;
        readonly Action mCancelButtonAction;
    }
}
