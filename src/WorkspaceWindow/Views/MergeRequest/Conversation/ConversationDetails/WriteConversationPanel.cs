/*
 * Builds the comment box at the bottom of a merge request conversation: a multi-line editor with @
 * user completion above a right-aligned row of action buttons. Each action sends the current
 * editor text, one shared progress-controls object and the ClearComment callback to the operations
 * interface, which does the work. The editor is emptied only when that interface invokes the
 * callback. SetMergeRequestStatus picks the status button to show: Open shows the close split
 * button with convert-to-draft in its menu, Draft shows mark-as-open with close in its menu, and
 * Closed shows reopen. The comment button stays visible but is enabled only while there is text.
 * Dispose unhooks all seven handlers and disposes the completion popup.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Controls.ApplicationLifetimes;

using AvaloniaEdit;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.MergeRequest;

using AppUiFramework.Controls.RichTextBox;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    internal class WriteConversationPanel : StackPanel
    {
        /// <summary>
        /// Every handler set in the build methods goes through this instance, and Dispose removes
        /// them through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Expose the built controls read-only; the backing fields are assigned once in the
        /// constructor.
        /// </summary>
        internal Button CommentButton { get { return mCommentButton; } }
        internal SplitButton CloseMergeRequestSplitButton { get { return mCloseMergeRequestSplitButton; } }
        internal SplitButton MarkAsOpenSplitButton { get { return mMarkAsOpenSplitButton; } }
        internal Button ReopenMergeRequestButton { get { return mReopenMergeRequestButton; } }
        internal MenuItem ConvertToDraftMenuItem { get { return mConvertToDraftMenuItem; } }
        internal MenuItem CloseMergeRequestMenuItem { get { return mCloseMergeRequestMenuItem; } }
        internal AvaloniaEdit.TextEditor CommentTextBox { get { return mCommentTextBox; } }

        internal WriteConversationPanel(
            MergeRequestStatus mergeRequestStatus,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            mConversationDetailsPanelOperations = conversationDetailsPanelOperations;

            // The status is reduced to a flag here; for example, None gives false, which later
            // makes the comment button the primary one.
            BuildComponents(
                mergeRequestStatus != MergeRequestStatus.None,
                usersProvider,
                out mCommentTextBox, out mUsersCompletionPopup,
                out mConvertToDraftMenuItem,
                out mCloseMergeRequestMenuItem,
                out mCloseMergeRequestSplitButton, out mMarkAsOpenSplitButton, out mReopenMergeRequestButton,
                out mCommentButton,
                out mProgressControls);

            // Must run after BuildComponents, because it sets visibility on buttons created there;
            // skipped, all three status buttons would start visible.
            SetMergeRequestStatus(mergeRequestStatus);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetTextChangedEvent(mCommentTextBox, TextBox_TextChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mCommentButton, CommentButton_Click);
            // The close handler is registered twice, on the split button and on the menu item, so
            // both registrations are removed.
            mEventExceptionsCatcher.UnsetClickEvent(mCloseMergeRequestSplitButton, CloseMergeRequestButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMarkAsOpenSplitButton, MarkAsOpen_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mReopenMergeRequestButton, ReopenMergeRequestButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mConvertToDraftMenuItem, ConvertToDraft_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCloseMergeRequestMenuItem, CloseMergeRequestButton_Click);
            // The popup was installed on the editor in BuildComponents and is released here with
            // the handlers.
            mUsersCompletionPopup.Dispose();
        }

        internal void SetMergeRequestStatus(MergeRequestStatus mergeRequestStatus)
        {
            // Open, Draft and Closed each show exactly one button; any other value, such as None
            // or Merged, hides all three.
            mCloseMergeRequestSplitButton.IsVisible = mergeRequestStatus == MergeRequestStatus.Open;
            mMarkAsOpenSplitButton.IsVisible = mergeRequestStatus == MergeRequestStatus.Draft;
            mReopenMergeRequestButton.IsVisible = mergeRequestStatus == MergeRequestStatus.Closed;
        }

        void TextBox_TextChanged(
            object sender,
            EventArgs e)
        {
            // Null or empty text disables the button, but whitespace-only text enables it.
            mCommentButton.IsEnabled = !string.IsNullOrEmpty(mCommentTextBox.Text);
        }

        void CommentButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // The text is passed unchanged; ClearComment is handed over so the operations side
            // decides when the box is emptied.
            mConversationDetailsPanelOperations.AddComment(
                mCommentTextBox.Text,
                mProgressControls,
                ClearComment);
        }

        /// <summary>
        /// Shared by the close split button's main part and by the close item in the mark-as-open
        /// menu.
        /// </summary>
        void CloseMergeRequestButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            mConversationDetailsPanelOperations.CloseMergeRequest(
                mCommentTextBox.Text,
                mProgressControls,
                ClearComment);
        }

        void ReopenMergeRequestButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            mConversationDetailsPanelOperations.ReopenMergeRequest(
                mCommentTextBox.Text,
                mProgressControls,
                ClearComment);
        }

        void ConvertToDraft_Click(
            object sender,
            RoutedEventArgs e)
        {
            mConversationDetailsPanelOperations.ConvertToDraft(
                mCommentTextBox.Text,
                mProgressControls,
                ClearComment);
        }

        void MarkAsOpen_Click(
            object sender,
            RoutedEventArgs e)
        {
            mConversationDetailsPanelOperations.MarkAsOpen(
                mCommentTextBox.Text,
                mProgressControls,
                ClearComment);
        }

        /// <summary>
        /// Called back by the operations interface, never directly by this panel.
        /// </summary>
        void ClearComment()
        {
            mCommentTextBox.Text = string.Empty;
        }

        void BuildComponents(
            bool isMergeRequest,
            UsersCompletionPopup.IDataProvider usersProvider,
            out AvaloniaEdit.TextEditor commentTextBox,
            out UsersCompletionPopup usersCompletionPopup,
            out MenuItem convertToDraftMenuItem,
            out MenuItem closeMergeRequestMenuItem,
            out SplitButton closeMergeRequestSplitButton,
            out SplitButton markAsOpenSplitButton,
            out Button reopenMergeRequestButton,
            out Button commentButton,
            out IProgressControls progressControls)
        {
            Spacing = 5;

            DockPanel commentTextAreaContainer = new DockPanel();

            // Multi-line editor with a localized placeholder; its height is kept between 64 and
            // 250.
            commentTextBox = AppUiFramework.ControlBuilder.RichTextBoxes.CreateTextBoxMultiline(
                PlasticLocalization.GetString(PlasticLocalization.Name.WriteAComment));

            commentTextBox.MaxHeight = 250;
            commentTextBox.MinHeight = 64;

            mEventExceptionsCatcher.SetTextChangedEvent(
                commentTextBox,
                TextBox_TextChanged);

            // Typing "@" triggers user completion from the provider; the instance is kept so
            // Dispose can release it.
            usersCompletionPopup = UsersCompletionPopup.Install(
                commentTextBox,
                usersProvider,
                "@");

            commentTextAreaContainer.AddChildren<AvaloniaEdit.TextEditor>(
                null, null, commentTextBox);

            // The validation area comes back through an out parameter so its progress indicator
            // and label can feed the progress controls below.
            Panel buttonsPanel = BuildButtonsPanel(
                isMergeRequest,
                out convertToDraftMenuItem,
                out closeMergeRequestMenuItem,
                out closeMergeRequestSplitButton,
                out markAsOpenSplitButton,
                out reopenMergeRequestButton,
                out commentButton,
                out ValidationArea validationArea);

            // One progress object is shared by all actions and is given the editor, the comment
            // button and the three status buttons; the two menu items are not passed to it.
            progressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                commentTextBox,
                commentButton,
                closeMergeRequestSplitButton,
                markAsOpenSplitButton,
                reopenMergeRequestButton);

            // Editor first, buttons row below it.
            Children.Add(commentTextAreaContainer);
            Children.Add(buttonsPanel);
        }

        Panel BuildButtonsPanel(
            bool isMergeRequest,
            out MenuItem convertToDraftMenuItem,
            out MenuItem closeMergeRequestMenuItem,
            out SplitButton closeMergeRequestSplitButton,
            out SplitButton markAsOpenSplitButton,
            out Button reopenMergeRequestButton,
            out Button commentButton,
            out ValidationArea validationArea)
        {
            // Horizontal row pushed to the right edge.
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;

            result.HorizontalAlignment = HorizontalAlignment.Right;

            // Menu items are built before the split buttons because each becomes the flyout of
            // another: convert-to-draft under close, and close under mark-as-open.
            convertToDraftMenuItem = AppUiFramework.Menu.MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.WorkspaceMergeRequestConvertToDraft));
            mEventExceptionsCatcher.SetClickEvent(convertToDraftMenuItem, ConvertToDraft_Click);

            closeMergeRequestMenuItem = AppUiFramework.Menu.MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.WorkspaceMergeRequestCloseMergeRequest));
            mEventExceptionsCatcher.SetClickEvent(closeMergeRequestMenuItem, CloseMergeRequestButton_Click);

            closeMergeRequestSplitButton = AppUiFramework.ControlBuilder.Buttons.CreateSplitButton(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.WorkspaceMergeRequestCloseMergeRequest));
            closeMergeRequestSplitButton.Flyout = AppUiFramework.Menu.MenuBuilder.BuildMenuFlyout(new Control[]
                    {
                        convertToDraftMenuItem
                    });
            // The split button's main part runs the close action; its arrow opens the flyout.
            mEventExceptionsCatcher.SetClickEvent(closeMergeRequestSplitButton, CloseMergeRequestButton_Click);
            closeMergeRequestSplitButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            closeMergeRequestSplitButton.VerticalAlignment = VerticalAlignment.Bottom;

            // Primary styling marks mark-as-open as the main action of a draft.
            markAsOpenSplitButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimarySplitButton(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.WorkspaceMergeRequestMarkAsOpen));
            markAsOpenSplitButton.Flyout = AppUiFramework.Menu.MenuBuilder.BuildMenuFlyout(new Control[]
                    {
                        closeMergeRequestMenuItem
                    });
            mEventExceptionsCatcher.SetClickEvent(markAsOpenSplitButton, MarkAsOpen_Click);
            markAsOpenSplitButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            markAsOpenSplitButton.VerticalAlignment = VerticalAlignment.Bottom;

            reopenMergeRequestButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceMergeRequestReopenMergeRequest));
            mEventExceptionsCatcher.SetClickEvent(reopenMergeRequestButton, ReopenMergeRequestButton_Click);
            reopenMergeRequestButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            reopenMergeRequestButton.VerticalAlignment = VerticalAlignment.Bottom;

            // Decided once at construction: with status None the comment button is primary,
            // because no status button will show; SetMergeRequestStatus never changes this
            // styling.
            commentButton = isMergeRequest ?
                AppUiFramework.ControlBuilder.Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ConversationComment)) :
                AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ConversationComment));
            mEventExceptionsCatcher.SetClickEvent(commentButton, CommentButton_Click);
            // Stays disabled until TextChanged sees non-empty text.
            commentButton.IsEnabled = false;
            commentButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            validationArea = new ValidationArea();

            // Left to right: validation area, the three status buttons, and the comment button
            // last.
            result.Children.Add(validationArea);            
            result.Children.Add(closeMergeRequestSplitButton);
            result.Children.Add(markAsOpenSplitButton);
            result.Children.Add(reopenMergeRequestButton);
            result.Children.Add(commentButton);

            return result;
        }

        /// <summary>
        /// Readonly, filled through the out parameters of BuildComponents during construction.
        /// </summary>
        readonly AvaloniaEdit.TextEditor mCommentTextBox;
        readonly UsersCompletionPopup mUsersCompletionPopup;

        readonly MenuItem mConvertToDraftMenuItem;
        readonly MenuItem mCloseMergeRequestMenuItem;

        readonly SplitButton mCloseMergeRequestSplitButton;
        readonly SplitButton mMarkAsOpenSplitButton;
        readonly Button mReopenMergeRequestButton;
        readonly Button mCommentButton;

        readonly IProgressControls mProgressControls;
        readonly IConversationDetailsPanelOperations mConversationDetailsPanelOperations;
    }
}
