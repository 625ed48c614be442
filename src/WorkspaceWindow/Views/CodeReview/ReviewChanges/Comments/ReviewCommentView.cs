/*
 * Displays one code review comment as a bordered card with an avatar header, a multi-line text
 * editor with '@' user completion, and a row of action buttons. The constructor builds every
 * control once, and SetData then fills them for a given comment and creates the
 * CommentViewOperations object that decides behaviour. Button clicks and text edits are forwarded
 * to that operations object, which drives the card back through the ICommentView members to toggle
 * editing, change button captions and show or hide header parts. SetData has to run before any
 * button is clicked, and Dispose removes the handlers registered during construction.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AvaloniaEdit;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Controls.RichTextBox;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common.GuiMessage;
using Codice.CM.Common;

using PlasticAvalonia.Ui;

using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments;

using PlasticGui;


namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Comments
{
    public class ReviewCommentView : Border
        , CommentViewOperations.ICommentView
    {

        /// <summary>
        /// Read through the operations object, so it has a value only after SetData has run.
        /// mCommentId is set separately, from the comment GUID.
        /// </summary>
        internal long Id => mOperations.CommentId;
        internal Button ReplySaveButton => mReplySaveButton;
        internal Button EditButton => mEditButton;
        internal Button DeleteCancelButton => mDeleteCancelButton;
        internal Button DiscardButton => mDiscardButton;

        /// <summary>
        /// Builds the whole control tree at once. The icon-type source is also kept in a field so
        /// that later code can reach it.
        /// </summary>
        public ReviewCommentView(
            Window parentWindow,
            ChangeCommentTypePanelLogic.IChangeCodeReviewIconType changeIconType,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            mChangeIconType = changeIconType;
            // Created once per view and passed to every operations object that SetData creates.
            mPlasticGuiMessage = new PlasticGuiMessage(parentWindow);

            BuildComponents(
                changeIconType,
                usersProvider);
        }

        /// <summary>
        /// Called to bind the card to a comment, and can be called again to rebind it. Header and
        /// text are filled first, and the operations object is replaced last, after the type panel
        /// logic has the comment's data.
        /// </summary>
        internal void SetData(
            CommentViewOperations.ICommentsView view,
            IReviewCommentOperations operations,
            CodeReviewCommentIndented comment,
            bool bIsSelected,
            bool bHasReply,
            bool bHasDiscardedReply,
            SEID currentSEID,
            string server)
        {
            mCommentId = comment.Comment.GUID;
            // Indent and selection affect only the outer margin and the border, so nesting is
            // shown purely by horizontal offset.
            SetBorderStyle(this, comment.Indent, bIsSelected);

            // The relative time is computed once here and is not refreshed while the card stays on
            // screen.
            mCreationDate.Text = Codice.Client.Common.Time.GetTimeAgoString(
                comment.Comment.LocalTimeStamp);
            mCommentTextBox.Text = comment.Comment.Comment;

            mCommentIdLabel.Text = comment.Comment.GUID.GetShortGuidString();

            // The id strip shows only for a saved plain comment. See IsCopyCommentIdVisible.
            mCopyCommentIdPanel.IsVisible =
                IsCopyCommentIdVisible(mCommentId, comment.Comment.Type);

            mChangeCommentTypePanelLogic.SetData(comment.Comment);

            // A fresh operations object is created on every call, so edit state from a previous
            // comment does not carry over. It shares this view's progress controls and message
            // helper.
            mOperations = new CommentViewOperations(
                view,
                this,
                operations,
                mChangeIconType,
                mPlasticGuiMessage,
                mProgressControls,
                comment,
                bHasReply,
                bHasDiscardedReply,
                currentSEID,
                server);
        }

        /// <summary>
        /// The operations object decides whether unsaved text blocks the caller, and reports this
        /// through cancel.
        /// </summary>
        public void HandleUnsavedComment(out bool cancel)
        {
            mOperations.HandleUnsavedComment(out cancel);
        }

        internal void FocusTextBox()
        {
            mCommentTextBox.FocusTextAreaAsync();
        }

        /// <summary>
        /// Removes the exact handlers added in BuildButtonsPanel, BuildCopyCommentIdPanel and
        /// BuildTextBoxPanel, using the same translator instance, and releases the completion popup
        /// attached to the editor.
        /// </summary>
        internal void Dispose()
        {
            mEditButton.UnsetClickEvent(EditButton_Click, mEventsTranslator);
            mDeleteCancelButton.UnsetClickEvent(DeleteButton_Click, mEventsTranslator);
            mReplySaveButton.UnsetClickEvent(ReplyButton_Click, mEventsTranslator);
            mDiscardButton.UnsetClickEvent(DiscardButton_Click, mEventsTranslator);
            mCopyCommentIdButton.UnsetClickEvent(CopyCommentIdButton_Click, mEventsTranslator);

            mCommentTextBox.UnsetTextChangedEvent(CommentTextBox_TextChanged, mEventsTranslator);
            mUsersCompletionPopup.Dispose();
        }

        /// <summary>
        /// Editability is taken from the editor's IsReadOnly flag itself, so no separate state can
        /// drift from what the user sees.
        /// </summary>
        bool CommentViewOperations.ICommentView.IsTextViewEditable()
        {
            return !mCommentTextBox.IsReadOnly;
        }

        string CommentViewOperations.ICommentView.GetText()
        {
            return mCommentTextBox.Text;
        }

        CodeReviewCommentType CommentViewOperations.ICommentView.GetCommentType()
        {
            return mChangeCommentTypePanelLogic.GetCommentType();
        }

        /// <summary>
        /// Entering edit mode gives the editor a minimum height of 215 so there is room to type,
        /// and switches to the edit background.
        /// </summary>
        void CommentViewOperations.ICommentView.SetTextViewEditable()
        {
            mCommentTextBox.IsReadOnly = false;
            mCommentTextBox.MinHeight = 215;
            mCommentTextBox.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextEditBackground);
            // Puts the caret after the last character. For example, with the text "ok" the offset
            // becomes 2, so typing appends to the existing text.
            mCommentTextBox.TextArea.Caret.Offset = mCommentTextBox.Text.Length;
        }

        /// <summary>
        /// Leaving edit mode drops the minimum height to 0, so the editor shrinks to fit its text,
        /// and it blends back into the card background.
        /// </summary>
        void CommentViewOperations.ICommentView.SetTextViewReadOnly()
        {
            mCommentTextBox.IsReadOnly = true;
            mCommentTextBox.MinHeight = 0;
            mCommentTextBox.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Background);
        }

        void CommentViewOperations.ICommentView.SetText(string text)
        {
            mCommentTextBox.Text = text;
        }

        /// <summary>
        /// Captions change here (Delete/Cancel, Reply/Save), so widths are equalised only after the
        /// new text is set. Otherwise the buttons would keep sizes measured for the old captions.
        /// </summary>
        void CommentViewOperations.ICommentView.UpdateButtons(
            bool isEditButtonVisible,
            bool isDeleteButtonVisible,
            bool isDiscardButtonVisible,
            string deleteCancelButtonText,
            string replySaveButtonText)
        {
            mEditButton.IsVisible = isEditButtonVisible;
            mDeleteCancelButton.IsVisible = isDeleteButtonVisible;
            mDiscardButton.IsVisible = isDiscardButtonVisible;
            mDeleteCancelButton.Content = deleteCancelButtonText;
            mReplySaveButton.Content = replySaveButtonText;
            UniformControlWidth.MakeUniformWidths(
                mEditButton,
                mReplySaveButton,
                mDeleteCancelButton,
                mDiscardButton);
        }

        /// <summary>
        /// The type is set as the panel's default before the panel is shown, so it opens with the
        /// current comment's type.
        /// </summary>
        void CommentViewOperations.ICommentView.ShowCommentType(CodeReviewCommentType type)
        {
            mChangeCommentTypePanel.SetDefaultValue(type);
            mChangeCommentTypePanel.IsVisible = true;
        }

        void CommentViewOperations.ICommentView.HideCommentType()
        {
            mChangeCommentTypePanel.IsVisible = false;
        }

        void CommentViewOperations.ICommentView.ShowHeaderLabels()
        {
            mAvatarImage.IsVisible = true;
            mOwner.IsVisible = true;
            mCreationDate.IsVisible = true;
        }

        void CommentViewOperations.ICommentView.HideHeaderLabels()
        {
            mAvatarImage.IsVisible = false;
            mOwner.IsVisible = false;
            mCreationDate.IsVisible = false;
        }

        /// <summary>
        /// One owner string feeds both the avatar lookup and the visible name label.
        /// </summary>
        void CommentViewOperations.ICommentView.SetOwner(string owner)
        {
            mAvatarImage.UserName = owner;
            mOwner.Text = owner;
        }

        /// <summary>
        /// The Copy-id button is not among these, so it stays usable while the other actions are
        /// locked.
        /// </summary>
        void CommentViewOperations.ICommentView.DisableCommentButtons()
        {
            mReplySaveButton.IsEnabled = false;
            mEditButton.IsEnabled = false;
            mDeleteCancelButton.IsEnabled = false;
            mDiscardButton.IsEnabled = false;
        }

        void CommentViewOperations.ICommentView.EnableCommentButtons()
        {
            mReplySaveButton.IsEnabled = true;
            mEditButton.IsEnabled = true;
            mDeleteCancelButton.IsEnabled = true;
            mDiscardButton.IsEnabled = true;
        }

        /// <summary>
        /// Every action handler only forwards to the operations object, which would be null if
        /// SetData had not run yet.
        /// </summary>
        void DeleteButton_Click(object sender, EventArgs e)
        {
            mOperations.DeleteButtonClick();
        }

        void ReplyButton_Click(object sender, EventArgs e)
        {
            mOperations.ReplyButtonClick();
        }

        void EditButton_Click(object sender, EventArgs e)
        {
            mOperations.EditButtonClick();
        }

        void DiscardButton_Click(object sender, EventArgs e)
        {
            mOperations.DiscardButtonClick();
        }

        void CommentTextBox_TextChanged(object sender, EventArgs e)
        {
            // SetData assigns the editor text before it creates mOperations, so on the first bind
            // this handler can run while the field is still null.
            if (mOperations == null)
                return;

            mOperations.SetTextDirty();
        }

        /// <summary>
        /// Static so that it depends only on its arguments and can style any border.
        /// </summary>
        static void SetBorderStyle(Border border, int indent, bool isSelected)
        {
            // The left margin grows by 10 per indent level. For example, indent 2 gives 5 + 2 * 10
            // = 25 on the left, with 5 on the right and 10 below each card as a gap.
            border.Margin = new Thickness(5 + indent * IndentSize, 0, 5, IndentSize);

            // A selected card gets a 2-pixel border in the selected-cell brush. Otherwise it falls
            // through to a 1-pixel button-border outline.
            if (isSelected)
            {
                border.BorderThickness = new Thickness(2);
                border.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.TreeDataGridSelectedCell);
                return;
            }

            border.BorderThickness = new Thickness(1);
            border.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.ButtonBorder);
        }

        void CopyCommentIdButton_Click(object sender, EventArgs e)
        {
            // The top level is null while the card is not attached to a window, and in that case
            // nothing is copied. The full GUID string is copied, while the label shows only the
            // short form.
            TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(
                mCommentId.ToString());
        }

        /// <summary>
        /// An empty GUID means the comment has no id yet, so there is nothing to copy. Otherwise
        /// the strip appears only for the plain Comment type.
        /// </summary>
        static bool IsCopyCommentIdVisible(Guid commentId, CodeReviewCommentType commentType)
        {
            if (commentId == Guid.Empty)
                return false;

            return commentType == CodeReviewCommentType.Comment;
        }

        void BuildComponents(
            ChangeCommentTypePanelLogic.IChangeCodeReviewIconType changeIconType,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            // Field initializers, including mEventsTranslator, have already run at this point, so
            // the build methods can register handlers with it.
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.None);
            Child = BuildContentPanel(changeIconType, usersProvider);
        }

        /// <summary>
        /// The build order matters. The header creates mChangeCommentTypePanel and the text box
        /// panel creates mCommentTextBox, and both are passed to the progress controls in
        /// BuildButtonsPanel.
        /// </summary>
        Panel BuildContentPanel(
            ChangeCommentTypePanelLogic.IChangeCodeReviewIconType changeIconType,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            DockPanel contentPanel = new DockPanel();

            Panel headerPanel = BuildHeaderPanel(changeIconType);
            Control textBoxPanel = BuildTextBoxPanel(usersProvider);
            Control buttonsPanel = BuildButtonsPanel();

            contentPanel.AddChildren(
                headerPanel,
                null,
                textBoxPanel,
                null,
                buttonsPanel);

            return contentPanel;
        }

        Control BuildTextBoxPanel(
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            // The editor starts empty and borderless, and its read-only look is applied later
            // through SetTextViewReadOnly.
            mCommentTextBox = RichTextBoxes.CreateTextBoxMultiline(string.Empty);
            mCommentTextBox.BorderThickness = new Thickness(0);
            mCommentTextBox.Margin = new Thickness(5, 5, 5, IndentSize);
            mCommentTextBox.SetTextChangedEvent(CommentTextBox_TextChanged, mEventsTranslator);

            // Typing "@" in the editor triggers user-name completion from the supplied provider.
            // The returned popup is kept so that Dispose can release it.
            mUsersCompletionPopup = UsersCompletionPopup
                .Install(mCommentTextBox, usersProvider, "@");

            return mCommentTextBox;
        }

        /// <summary>
        /// In a DockPanel the last child fills the remaining space by default. The type panel is
        /// added last, so it sits centred between the name on the left and the date on the right.
        /// </summary>
        Panel BuildHeaderPanel(ChangeCommentTypePanelLogic.IChangeCodeReviewIconType changeIconType)
        {
            DockPanel headerPanel = new DockPanel
            {
                Margin = new Thickness(IndentSize, 5, IndentSize, 0)
            };

            // A fixed 28x28 size keeps header rows the same height whether or not an avatar image
            // loads.
            mAvatarImage = new AvatarImage
            {
                VerticalAlignment = VerticalAlignment.Center,
                Width = 28,
                Height = 28,
            };

            mOwner = TextBlocks.CreateSelectableTextBlock();
            mOwner.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            mOwner.VerticalAlignment = VerticalAlignment.Center;
            mOwner.FontWeight = FontWeight.SemiBold;

            mCreationDate = TextBlocks.CreateSelectableTextBlock();
            mCreationDate.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Info);
            mCreationDate.VerticalAlignment = VerticalAlignment.Center;

            mChangeCommentTypePanel = BuildChangeCommentTypePanel(changeIconType);
            mChangeCommentTypePanel.HorizontalAlignment = HorizontalAlignment.Center;
            mChangeCommentTypePanel.Margin = new Thickness(0, 5, 0, 0);

            DockPanel.SetDock(mAvatarImage, Dock.Left);
            DockPanel.SetDock(mOwner, Dock.Left);
            DockPanel.SetDock(mCreationDate, Dock.Right);

            headerPanel.Children.Add(mAvatarImage);
            headerPanel.Children.Add(mOwner);
            headerPanel.Children.Add(mCreationDate);
            headerPanel.Children.Add(mChangeCommentTypePanel);

            return headerPanel;
        }

        ChangeCommentTypeView BuildChangeCommentTypePanel(
            ChangeCommentTypePanelLogic.IChangeCodeReviewIconType changeIconType)
        {
            mChangeCommentTypePanelLogic = new ChangeCommentTypePanelLogic(changeIconType);
            return new ChangeCommentTypeView(mChangeCommentTypePanelLogic);
        }

        ChangeCommentTypeView BuildChangeCommentTypeView()
        {
            mChangeCommentTypePanelLogic = new ChangeCommentTypePanelLogic(mChangeIconType);
            return new ChangeCommentTypeView(mChangeCommentTypePanelLogic);
        }

        /// <summary>
        /// Builds the footer. The copy-id strip is docked left, and the action buttons are
        /// right-aligned in the remaining space, with a top-only border separating them from the
        /// text.
        /// </summary>
        Border BuildButtonsPanel()
        {
            DockPanel buttonsPanel = new DockPanel();
            StackPanel buttons = new StackPanel();

            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;

            mEditButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.EditButton));
            mEditButton.SetClickEvent(EditButton_Click, mEventsTranslator);

            mDeleteCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
            mDeleteCancelButton.SetClickEvent(DeleteButton_Click, mEventsTranslator);

            mReplySaveButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.ReplySaveButton));
            mReplySaveButton.SetClickEvent(ReplyButton_Click, mEventsTranslator);

            mDiscardButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.DiscardReplyButton));
            mDiscardButton.SetClickEvent(DiscardButton_Click, mEventsTranslator);

            mCopyCommentIdPanel = BuildCopyCommentIdPanel();

            mEditButton.Margin = new Thickness(5, 0, 0, 0);
            mDeleteCancelButton.Margin = new Thickness(5, 0, 0, 0);
            mReplySaveButton.Margin = new Thickness(5, 0, 0, 0);
            mDiscardButton.Margin = new Thickness(5, 0, 0, 0);

            ValidationArea validationArea = new ValidationArea();

            // Receives the editor, all four action buttons and the type panel, which it handles
            // together with the validation area's progress and label while an operation runs.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                mCommentTextBox,
                mEditButton,
                mDeleteCancelButton,
                mReplySaveButton,
                mDiscardButton,
                mChangeCommentTypePanel);

            // The validation area sits to the left of the buttons, so progress or error text
            // appears next to the action that was triggered.
            buttons.Children.Add(validationArea);
            buttons.Children.Add(mEditButton);
            buttons.Children.Add(mReplySaveButton);
            buttons.Children.Add(mDeleteCancelButton);
            buttons.Children.Add(mDiscardButton);

            DockPanel.SetDock(mCopyCommentIdPanel, Dock.Left);

            buttonsPanel.Children.Add(mCopyCommentIdPanel);
            buttonsPanel.Children.Add(buttons);

            Border result = Borders.CreateBorder(buttonsPanel, new Thickness(0, 1, 0, 0));
            result.Padding = new Thickness(IndentSize, 0);

            return result;
        }

        Panel BuildCopyCommentIdPanel()
        {
            StackPanel copyCommentIdPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
            };

            // A selectable monospace text box, so the short id can also be copied by hand and its
            // characters line up.
            mCommentIdLabel = TextBoxes.CreateSelectableLabel();
            mCommentIdLabel.VerticalContentAlignment = VerticalAlignment.Center;
            mCommentIdLabel.HorizontalContentAlignment = HorizontalAlignment.Center;
            mCommentIdLabel.FontFamily = ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Monospace);
            mCommentIdLabel.Padding = new Thickness(0);

            // The button shows an icon only, and the localized "copy to clipboard" text is passed
            // with it.
            mCopyCommentIdButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.IconCopy),
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyToClipboard));
            mCopyCommentIdButton.SetClickEvent(CopyCommentIdButton_Click, mEventsTranslator);

            copyCommentIdPanel.Children.Add(mCommentIdLabel);
            copyCommentIdPanel.Children.Add(mCopyCommentIdButton);

            return copyCommentIdPanel;
        }

        /// <summary>
        /// Used both as the per-level indent step and as the general outer padding, so changing it
        /// rescales nesting and spacing together.
        /// </summary>
        const double IndentSize = 10;

        AvatarImage mAvatarImage;
        TextBlock mOwner;
        TextBlock mCreationDate;
        ChangeCommentTypeView mChangeCommentTypePanel;
        TextEditor mCommentTextBox;
        UsersCompletionPopup mUsersCompletionPopup;
        TextBox mCommentIdLabel;
        Panel mCopyCommentIdPanel;
        Button mCopyCommentIdButton;
        Button mEditButton;
        Guid mCommentId;
        Button mDeleteCancelButton;
        Button mReplySaveButton;
        Button mDiscardButton;

        IProgressControls mProgressControls;

        CommentViewOperations mOperations;
        ChangeCommentTypePanelLogic mChangeCommentTypePanelLogic;

        PlasticGuiMessage mPlasticGuiMessage;
        /// <summary>
        /// Initialized at declaration so it exists before the constructor body builds controls.
        /// Every handler is set and unset through this one instance.
        /// </summary>
        ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        ChangeCommentTypePanelLogic.IChangeCodeReviewIconType mChangeIconType;
    }
}
