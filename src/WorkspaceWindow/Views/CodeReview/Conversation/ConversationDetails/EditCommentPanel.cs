/*
 * Provides a multiline editor with Cancel and Save buttons for changing a comment's text. Setting
 * Text records a baseline, and Save is enabled only while the text is non-empty and differs from
 * that baseline. The button clicks invoke the save and cancel callbacks passed to the constructor.
 * Handlers are wired through EventExceptionsCatcher with one shared translator and unwired in
 * Dispose, which also disposes the @-mention completion popup. ProgressControls exposes a
 * validation area built over both buttons for use while an operation runs.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls.RichTextBox;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;

using PlasticGui;
using PlasticAvalonia.Ui;
using AvaloniaEdit.TextArea;
using AppUiFramework.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    internal class EditCommentPanel : StackPanel
    {
        /// <summary>
        /// The setter makes the assigned value the new baseline that Save is compared against.
        /// </summary>
        internal string Text
        {
            get
            {
                return mTextBox.Text;
            }
            set
            {
                mOriginalText = value;
                mTextBox.Text = value;
                // Recomputes the Save state directly so it reflects the new baseline at once.
                OnTextChanged();
            }
        }

        internal IProgressControls ProgressControls
        {
            get { return mProgressControls; }
        }

        internal EditCommentPanel(
            Action saveButtonAction,
            Action cancelButtonAction,
            IDataProvider usersProvider)
        {
            mSaveButtonAction = saveButtonAction;
            mCancelButtonAction = cancelButtonAction;

            BuildComponents(usersProvider);
        }

        /// <summary>
        /// Removes exactly the handlers registered in BuildComponents, using the same translator
        /// instance they were set with.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetTextChangedEvent(
                mTextBox, TextBox_TextChanged, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mSaveButton, SaveButton_Click, mEventsTranslator);

            mUsersCompletionPopup.Dispose();
        }

        internal void FocusTextBox()
        {
            mTextBox.FocusTextAreaAsync();
        }

        void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            mSaveButtonAction.Invoke();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            mCancelButtonAction.Invoke();
        }

        void TextBox_TextChanged(object sender, EventArgs e)
        {
            OnTextChanged();
        }

        void OnTextChanged()
        {
            // For example, with Text set to "abc", Save is disabled, typing "abcd" enables it, and
            // reverting to "abc" or clearing the box disables it again.
            mSaveButton.IsEnabled = !string.IsNullOrEmpty(mTextBox.Text) && mTextBox.Text != mOriginalText;
        }

        void BuildComponents(IDataProvider usersProvider)
        {
            Margin = new Thickness(0, 5, 0, 20);
            Spacing = 5;

            DockPanel mainPanel = new DockPanel();

            mButtonsPanel = new StackPanel();
            mButtonsPanel.Orientation = Orientation.Horizontal;
            mButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;
            mButtonsPanel.Spacing = 5;

            mTextBox = ControlBuilder.RichTextBoxes.CreateTextBoxMultiline(
                PlasticLocalization.GetString(PlasticLocalization.Name.WriteMessage));
            mTextBox.MinHeight = 64;
            mTextBox.MaxHeight = 150;
            mTextBox.Margin = ControlBuilder.Margin.DefaultLeft;
            EventExceptionsCatcher.SetTextChangedEvent(mTextBox, TextBox_TextChanged, mEventsTranslator);

            // Attaches a completion popup, triggered by "@", that offers users from the provider,
            // and keeps it so Dispose can release it.
            mUsersCompletionPopup = UsersCompletionPopup
                .Install(mTextBox, usersProvider, "@");

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.TextCancel));
            EventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click, mEventsTranslator);

            mSaveButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonSave));
            EventExceptionsCatcher.SetClickEvent(mSaveButton, SaveButton_Click, mEventsTranslator);

            // Starts disabled because nothing has been typed or loaded yet.
            mSaveButton.IsEnabled = false;

            // Keeps Cancel and Save the same width.
            UniformControlWidth.MakeUniformWidths(new[] { mCancelButton, mSaveButton });

            mainPanel.AddChildren(null, null, mTextBox, null, null, DockPanelChildrenOrder.Normal);

            ValidationArea validationArea = new ValidationArea();

            // Binds the validation area's progress indicator and label together with both buttons,
            // which are then exposed through ProgressControls.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new[] { mCancelButton, mSaveButton });

            // The validation area sits to the left of the right-aligned buttons.
            mButtonsPanel.Children.Add(validationArea);
            mButtonsPanel.Children.Add(mCancelButton);
            mButtonsPanel.Children.Add(mSaveButton);

            Children.Add(mainPanel);
            Children.Add(mButtonsPanel);
        }

        StackPanel mButtonsPanel;
        RichTextBox mTextBox;
        UsersCompletionPopup mUsersCompletionPopup;

        Button mCancelButton;
        Button mSaveButton;

        string mOriginalText;

        IProgressControls mProgressControls;

        readonly Action mSaveButtonAction;
        readonly Action mCancelButtonAction;
        /// <summary>
        /// A single instance is needed so Dispose can unset the handlers it set.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
