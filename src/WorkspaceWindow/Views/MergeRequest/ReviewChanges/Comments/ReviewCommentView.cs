/*
 * Renders one code-review comment as a bordered card. The card has a header with an avatar, the
 * owner, the relative creation time and a comment-type selector, then a multiline editor for the
 * text, then a footer with a copyable short comment id and the Edit, Reply/Save, Delete/Cancel and
 * Discard buttons. The constructor builds every control once. SetData later fills the controls
 * from a CodeReviewCommentIndented and creates the CommentViewOperations object that button
 * clicks, text edits and type changes are forwarded to. That object drives the card back through
 * the ICommentView members. Dispose unhooks the handlers registered through the shared
 * EventExceptionsCatcher.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AvaloniaEdit;
using AvaloniaEdit.Indentation;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Controls.RichTextBox;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.CM.Common;

using GuidExtensions = System.GuidExtensions;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments.ChangeCommentTypePanelLogic;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments.CommentViewOperations;
using ThemeImages = AppUiFramework.PlasticImages;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Comments
{
    public class ReviewCommentView : Border, ICommentView, ICommentTypeSelector
    {
        /// <summary>
        /// Reads through mOperations, so it is only usable after SetData; before that the field is
        /// null and the getter throws a NullReferenceException.
        /// </summary>
        internal Int64 Id { get { return mOperations.CommentId; } }
        internal Button ReplySaveButton { get { return mReplySaveButton; } }
        internal Button EditButton { get { return mEditButton; } }
        internal Button DeleteCancelButton { get { return mDeleteCancelButton; } }
        internal Button DiscardButton { get { return mDiscardButton; } }
        internal ChangeCommentTypeView ChangeCommentTypePanel { get => mChangeCommentTypePanel; }

        /// <summary>
        /// Only builds the controls: the card shows no comment data and has no operations object
        /// until SetData runs.
        /// </summary>
        public ReviewCommentView(
            Window parentWindow,
            IChangeCodeReviewIconType changeIconType,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            mChangeIconType = changeIconType;
            // Created once here and handed to every operations object that SetData builds, so all
            // message boxes from this card use the same parent window.
            mPlasticGuiMessage = new Ui.PlasticGuiMessage(parentWindow);

            BuildComponents(changeIconType, usersProvider);
        }

        /// <summary>
        /// Each call replaces mOperations with a new instance bound to the given comment, so the
        /// card can be refilled with another comment without rebuilding its controls.
        /// </summary>
        internal void SetData(
            ICommentsView view,
            IReviewCommentOperations operations,
            CodeReviewCommentIndented comment,
            bool bIsSelected,
            bool bHasReply,
            bool bHasDiscardedReply,
            SEID currentSEID,
            string server)
        {
            mCommentId = comment.Comment.GUID;

            // Nesting is shown only through the left margin; see SetBorderStyle for the numbers.
            SetBorderStyle(this, comment.Indent, bIsSelected);

            mCreationDate.Text = Time.GetTimeAgoString(comment.Comment.LocalTimeStamp);
            // The text is loaded before mOperations is created, which is why the TextChanged
            // handler checks for null on the first call.
            mCommentTextBox.Text = comment.Comment.Comment;

            // Only a shortened form is displayed; the copy button puts the full Guid string on the
            // clipboard.
            mCommentIdLabel.Text = GuidExtensions.GetShortGuidString(mCommentId);
            mCopyCommentIdPanel.IsVisible = IsCopyCommentIdVisible(mCommentId, comment.Comment.Type);

            // The type panel logic gets the comment before the operations object exists; later
            // type picks come back through ICommentTypeSelector.CommentTypeChanged.
            mChangeCommentTypePanelLogic.SetData(comment.Comment);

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
        /// The operations object decides the value of cancel; this view only forwards the call.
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
        /// Not IDisposable, so the owner must call this when the card is dropped. Each unset here
        /// matches a set in BuildTextBoxPanel, BuildButtonsPanel or BuildCopyCommentIdPanel, so a
        /// new handler added there needs a matching line here.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mEditButton, EditButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteCancelButton, DeleteButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mReplySaveButton, ReplyButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiscardButton, DiscardButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopyCommentIdButton, CopyCommentIdButton_Click);
            mEventExceptionsCatcher.UnsetTextChangedEvent(mCommentTextBox, CommentTextBox_TextChanged);
            mChangeCommentTypePanel.Dispose();
            mUsersCompletionPopup.Dispose();
        }

        /// <summary>
        /// The ICommentView members are explicit, so only code holding the interface, such as the
        /// operations object, can call them.
        /// </summary>
        bool ICommentView.IsTextViewEditable()
        {
            return !mCommentTextBox.IsReadOnly;
        }

        string ICommentView.GetText()
        {
            return mCommentTextBox.Text;
        }

        CodeReviewCommentType ICommentView.GetCommentType()
        {
            return mChangeCommentTypePanelLogic.GetCommentType();
        }

        /// <summary>
        /// Grows the editor to a 215 minimum height and tints it. The caret moves to the end so
        /// that typing appends to the existing text.
        /// </summary>
        void ICommentView.SetTextViewEditable()
        {
            mCommentTextBox.IsReadOnly = false;
            mCommentTextBox.MinHeight = EDITABLE_TEXT_BOX_MIN_HEIGHT;
            mCommentTextBox.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundInfoState);
            mCommentTextBox.TextArea.Caret.Offset = mCommentTextBox.Text.Length;
        }

        void ICommentView.SetTextViewReadOnly()
        {
            mCommentTextBox.IsReadOnly = true;
            // A zero minimum lets the read-only text shrink back to its content height.
            mCommentTextBox.MinHeight = 0;
            mCommentTextBox.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Transparent);
        }

        void ICommentView.SetText(string text)
        {
            mCommentTextBox.Text = text;
        }

        /// <summary>
        /// Reply/Save is never hidden here, only relabelled; after the texts change the widths are
        /// recomputed.
        /// </summary>
        void ICommentView.UpdateButtons(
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
            MakeButtonWidthsUniform();
        }

        void ICommentView.SetReplySaveButtonText(string text)
        {
            mReplySaveButton.Content = text;
            MakeButtonWidthsUniform();
        }

        void ICommentView.ShowCommentType(CodeReviewCommentType type)
        {
            mChangeCommentTypePanel.SetCommentType(type);
            mChangeCommentTypePanel.IsVisible = true;
        }

        void ICommentView.HideCommentType()
        {
            mChangeCommentTypePanel.IsVisible = false;
        }

        void ICommentView.ShowHeaderLabels()
        {
            mAvatarImage.IsVisible = true;
            mOwner.IsVisible = true;
            mCreationDate.IsVisible = true;
        }

        void ICommentView.HideHeaderLabels()
        {
            mAvatarImage.IsVisible = false;
            mOwner.IsVisible = false;
            mCreationDate.IsVisible = false;
        }

        void ICommentView.SetOwner(string owner)
        {
            mAvatarImage.UserName = owner;
            mOwner.Text = owner;
        }

        /// <summary>
        /// The copy-id button is left out, so the id can still be copied while an operation runs.
        /// </summary>
        void ICommentView.DisableCommentButtons()
        {
            mReplySaveButton.IsEnabled = false;
            mEditButton.IsEnabled = false;
            mDeleteCancelButton.IsEnabled = false;
            mDiscardButton.IsEnabled = false;
        }

        void ICommentView.EnableCommentButtons()
        {
            mReplySaveButton.IsEnabled = true;
            mEditButton.IsEnabled = true;
            mDeleteCancelButton.IsEnabled = true;
            mDiscardButton.IsEnabled = true;
        }

        /// <summary>
        /// Raised by the ChangeCommentTypePanelLogic built in BuildChangeCommentTypePanel, which
        /// holds this view as its selector.
        /// </summary>
        void ICommentTypeSelector.CommentTypeChanged(CodeReviewCommentType type)
        {
            mOperations.CommentTypeChanged(type);
        }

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
            // This is null when the text is set before SetData has built the operations object,
            // and then no dirty flag is recorded.
            if (mOperations == null)
                return;
            mOperations.SetTextDirty();
        }

        void MakeButtonWidthsUniform()
        {
            // While the type panel is visible, the reply texts for a new comment are passed to the
            // width calculation; otherwise an empty array is passed.
            string[] replyButtonTextsAffected = mChangeCommentTypePanel.IsVisible ?
               CommentViewOperations.GetReplyButtonTextsForNewComment() : new string[0];

            UniformControlWidth.MakeUniformWidths(
                replyButtonTextsAffected,
                mEditButton, mReplySaveButton, mDeleteCancelButton, mDiscardButton);
        }

        /// <summary>
        /// A selected card gets a 2-pixel Foreground border, and every other card gets a 1-pixel
        /// BorderHover border.
        /// </summary>
        static void SetBorderStyle(Border border, int indent, bool isSelected)
        {
            // With IndentSize 10 and indent 2, the margin is left 25, top 0, right 5, bottom 10;
            // indent 0 gives left 5.
            border.Margin = new Thickness(5 + indent * IndentSize, 0, 5, IndentSize);

            if (isSelected)
            {
                border.BorderThickness = new Thickness(2);
                border.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Foreground);
                return;
            }

            border.BorderThickness = new Thickness(1);
            border.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderHover);
        }

        void CopyCommentIdButton_Click(object sender, EventArgs e)
        {
            // When the card is not attached to a window, TopLevel is null and nothing is copied.
            // SetTextAsync is not awaited.
            TopLevel topLevel = TopLevel.GetTopLevel(this);
            IClipboard clipboard = topLevel?.Clipboard;
            clipboard?.SetTextAsync(mCommentId.ToString());
        }

        /// <summary>
        /// The panel is shown only for a non-empty id on a Regular comment, so a Guid.Empty id
        /// hides it whatever the type.
        /// </summary>
        static bool IsCopyCommentIdVisible(Guid commentId, CodeReviewCommentType commentType)
        {
            if (commentId == Guid.Empty)
                return false;

            return commentType == CodeReviewCommentType.Regular;
        }

        void BuildComponents(
            IChangeCodeReviewIconType changeIconType,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Rounded0);
            Child = BuildContentPanel(changeIconType, usersProvider);
        }

        Panel BuildContentPanel(
            IChangeCodeReviewIconType changeIconType,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            DockPanel result = new DockPanel();

            // Arguments are evaluated left to right, and that order matters: BuildButtonsPanel
            // reads mCommentTextBox and mChangeCommentTypePanel, which are only set by the two
            // builders before it.
            result.AddChildren(
                BuildHeaderPanel(changeIconType),
                null,
                BuildTextBoxPanel(usersProvider),
                null,
                BuildButtonsPanel());

            return result;
        }

        Control BuildTextBoxPanel(UsersCompletionPopup.IDataProvider usersProvider)
        {
            mCommentTextBox = ControlBuilder.RichTextBoxes.CreateTextBoxMultiline(string.Empty);

            mCommentTextBox.BorderThickness = new Thickness(0);
            mCommentTextBox.Margin = new Thickness(5, 5, 5, IndentSize);
            // Registered through the catcher so that Dispose can remove the same handler.
            mEventExceptionsCatcher.SetTextChangedEvent(mCommentTextBox, CommentTextBox_TextChanged);
            // Adds mention completion on the "@" symbol to the editor; the returned popup is
            // disposed in Dispose.
            mUsersCompletionPopup = UsersCompletionPopup.Install(
                mCommentTextBox,
                usersProvider,
                DEFAULT_MENTION_SYMBOL);

            return mCommentTextBox;
        }

        Panel BuildHeaderPanel(IChangeCodeReviewIconType changeIconType)
        {
            DockPanel headerPanel = new DockPanel();
            headerPanel.Margin = new Thickness(IndentSize, 5, IndentSize, 0);

            mAvatarImage = new AvatarImage();
            mAvatarImage.VerticalAlignment = VerticalAlignment.Center;
            mAvatarImage.Width = mAvatarImage.Height = AVATAR_WIDTH;

            mOwner = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            mOwner.Margin = ControlBuilder.Margin.DefaultLeft;
            mOwner.VerticalAlignment = VerticalAlignment.Center;
            mOwner.FontWeight = FontWeight.DemiBold;

            mCreationDate = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            mCreationDate.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Warn);
            mCreationDate.VerticalAlignment = VerticalAlignment.Center;

            // This panel is added last and gets no dock, so the DockPanel fills the space left
            // between the owner and the date with it, centered.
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
            IChangeCodeReviewIconType changeIconType)
        {
            // This view is passed as the ICommentTypeSelector, and the logic is kept in a field
            // because SetData and GetCommentType read it later.
            mChangeCommentTypePanelLogic = new ChangeCommentTypePanelLogic(changeIconType, this);
            ChangeCommentTypeView result = new ChangeCommentTypeView(mChangeCommentTypePanelLogic);
            return result;
        }

        ChangeCommentTypeView BuildChangeCommentTypeView()
        {
            mChangeCommentTypePanelLogic = new ChangeCommentTypePanelLogic(mChangeIconType, this);
            return new ChangeCommentTypeView(mChangeCommentTypePanelLogic);
        }

        Border BuildButtonsPanel()
        {
            DockPanel buttonsContainerPanel = new DockPanel();

            StackPanel buttonsPanel = new StackPanel();
            buttonsPanel.Orientation = Orientation.Horizontal;
            buttonsPanel.HorizontalAlignment = HorizontalAlignment.Right;

            mEditButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ReviewCommentEdit));
            mEventExceptionsCatcher.SetClickEvent(mEditButton, EditButton_Click);

            mDeleteCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
            mEventExceptionsCatcher.SetClickEvent(mDeleteCancelButton, DeleteButton_Click);

            mReplySaveButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Reply));
            mEventExceptionsCatcher.SetClickEvent(mReplySaveButton, ReplyButton_Click);

            mDiscardButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Discard));
            mEventExceptionsCatcher.SetClickEvent(mDiscardButton, DiscardButton_Click);

            mCopyCommentIdPanel = BuildCopyCommentIdPanel();

            mEditButton.Margin = new Thickness(5, 0, 0, 0);
            mDeleteCancelButton.Margin = new Thickness(5, 0, 0, 0);
            mReplySaveButton.Margin = new Thickness(5, 0, 0, 0);
            mDiscardButton.Margin = new Thickness(5, 0, 0, 0);

            Ui.ValidationArea validationArea = new Ui.ValidationArea();

            // Gets the validation area's progress bar and label, plus the editor, the four action
            // buttons and the type panel. SetData hands this instance to each operations object.
            mProgressControls = new Ui.ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mCommentTextBox,
                    mEditButton, mDeleteCancelButton, mReplySaveButton, mDiscardButton,
                    mChangeCommentTypePanel });

            // Right-aligned horizontally, with the validation area first, followed by Edit,
            // Reply/Save, Delete/Cancel and Discard.
            buttonsPanel.Children.Add(validationArea);
            buttonsPanel.Children.Add(mEditButton);
            buttonsPanel.Children.Add(mReplySaveButton);
            buttonsPanel.Children.Add(mDeleteCancelButton);
            buttonsPanel.Children.Add(mDiscardButton);

            // The copy-id panel sits on the left, and the last child, the buttons panel, fills the
            // rest of the width, where it aligns right.
            DockPanel.SetDock(mCopyCommentIdPanel, Dock.Left);
            buttonsContainerPanel.Children.Add(mCopyCommentIdPanel);
            buttonsContainerPanel.Children.Add(buttonsPanel);

            // Only a 1-pixel top edge is drawn, which separates the footer from the text.
            Border result = ControlBuilder.Borders.CreateBorder(buttonsContainerPanel, new Thickness(0, 1, 0, 0));
            result.Padding = new Thickness(IndentSize, 0);
            return result;
        }

        Panel BuildCopyCommentIdPanel()
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;

            mCommentIdLabel = ControlBuilder.TextBoxes.CreateSelectableLabel();
            mCommentIdLabel.VerticalContentAlignment = VerticalAlignment.Center;
            mCommentIdLabel.HorizontalContentAlignment = HorizontalAlignment.Center;
            mCommentIdLabel.FontFamily = ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Consola10);
            mCommentIdLabel.Padding = new Thickness(0);

            mCopyCommentIdButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                ThemeImages.GetImage(ThemeImages.Name.IconCopyToClipboard),
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyCommentIdToClipboard));
            mEventExceptionsCatcher.SetClickEvent(mCopyCommentIdButton, CopyCommentIdButton_Click);

            result.Children.Add(mCommentIdLabel);
            result.Children.Add(mCopyCommentIdButton);

            return result;
        }

        AppUiFramework.Controls.AvatarImage mAvatarImage;
        Avalonia.Controls.TextBlock mOwner;
        Avalonia.Controls.TextBlock mCreationDate;
        ChangeCommentTypeView mChangeCommentTypePanel;
        AvaloniaEdit.TextEditor mCommentTextBox;
        AppUiFramework.Controls.RichTextBox.UsersCompletionPopup mUsersCompletionPopup;

        Avalonia.Controls.TextBox mCommentIdLabel;
        Avalonia.Controls.Panel mCopyCommentIdPanel;
        Avalonia.Controls.Button mCopyCommentIdButton;

        Avalonia.Controls.Button mEditButton;
        /// <summary>
        /// Id of the comment currently shown; Guid.Empty keeps the copy panel hidden.
        /// </summary>
        Guid mCommentId;
        Avalonia.Controls.Button mDeleteCancelButton;
        Avalonia.Controls.Button mReplySaveButton;
        Avalonia.Controls.Button mDiscardButton;

        IProgressControls mProgressControls;

        readonly AppUiFramework.Exceptions.EventExceptionsCatcher
            mEventExceptionsCatcher = new AppUiFramework.Exceptions.EventExceptionsCatcher();

        /// <summary>
        /// Null until SetData; the Id getter, HandleUnsavedComment and the click handlers all
        /// depend on it.
        /// </summary>
        CommentViewOperations mOperations;
        ChangeCommentTypePanelLogic mChangeCommentTypePanelLogic;
        IChangeCodeReviewIconType mChangeIconType;

        Ui.PlasticGuiMessage mPlasticGuiMessage;

        /// <summary>
        /// Minimum editor height while editing; read-only mode resets it to 0.
        /// </summary>
        const double EDITABLE_TEXT_BOX_MIN_HEIGHT = 215;
        const double AVATAR_WIDTH = 28;
        const string DEFAULT_MENTION_SYMBOL = "@";
        /// <summary>
        /// Used both as the per-level indent step in SetBorderStyle and as a common margin and
        /// padding size.
        /// </summary>
        const double IndentSize = 10;
    }
}
