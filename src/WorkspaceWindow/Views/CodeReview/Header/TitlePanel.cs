/*
 * Shows a code review's title in a header row, as a read-only selectable text block that can be
 * swapped for an editable text box, next to edit, save and cancel buttons and a status icon. The
 * panel implements TitlePanelOperations.ITitlePanel, so a TitlePanelOperations instance drives
 * editing. Clicks and text changes are forwarded to it, and it calls back to swap the controls,
 * reset text, toggle the save button and read the current title. Controls and handlers are built
 * in the constructor, but the operations object exists only after Initialize. Initialize must
 * therefore run before the buttons are used. Dispose unhooks the handlers that BuildComponents
 * registered.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common.GuiMessage;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview.Header;
using Codice.CM.Common;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Header
{
    public class TitlePanel : DockPanel, TitlePanelOperations.ITitlePanel
    {
        internal TitlePanel(int reviewStatusId)
        {
            BuildComponents(reviewStatusId);
        }

        internal void Initialize(
            RepositorySpec repSpec,
            long reviewId,
            string reviewTitle,
            IRefreshableView codeReviewView,
            Window parentWindow)
        {
            // Both controls start with the same formatted text, so a later reset or commit copies
            // between matching values. If the text observer fires for this assignment on the first
            // Initialize, mOperations is still null, so the title is not marked dirty.
            mTitleEntry.Text = mEditableTitle.Text = CommentFormatter.GetFormattedComment(reviewTitle);
            mParentWindow = parentWindow;

            // The panel passes itself as the ITitlePanel callback target, so the operations object
            // can change the visible controls and buttons. Messages are shown relative to the
            // parent window.
            mOperations = new TitlePanelOperations(
                repSpec,
                reviewId,
                codeReviewView,
                this,
                new PlasticGuiMessage(parentWindow));

            // Runs after the title text is set, so whatever state Initialize applies is based on
            // the real title.
            mOperations.Initialize();
        }

        internal void SetReviewStatus(int statusId)
        {
            mStatusIcon.SetStatus(statusId);
        }

        internal void HandleUnsavedTitle(out bool cancel)
        {
            mOperations.HandleUnsavedTitle(out cancel);
        }

        internal void Dispose()
        {
            // Each handler is removed with the same translator instance used in BuildComponents,
            // pairing every Set call with an Unset call.
            EventExceptionsCatcher.UnsetClickEvent(mEditButton, EditTitleButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveTitleButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelTitleButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetObservableTextProperty(mEditableTitle, TitleTextBox_TextChanged, mEventsTranslator);
        }

        string TitlePanelOperations.ITitlePanel.GetTitle()
        {
            return mEditableTitle.Text;
        }

        void TitlePanelOperations.ITitlePanel.ResetTitle()
        {
            // Discards pending edits by copying the last committed text from the read-only block
            // back into the text box.
            mEditableTitle.Text = mTitleEntry.Text;
        }

        void TitlePanelOperations.ITitlePanel.SetTitleEditable()
        {
            mTitleEntry.IsVisible = false;
            mEditableTitle.IsVisible = true;
            // Moves focus to the text box so the user can type right after pressing edit.
            mEditableTitle.Focus();
        }

        void TitlePanelOperations.ITitlePanel.SetTitleReadOnly()
        {
            mTitleEntry.IsVisible = true;
            mEditableTitle.IsVisible = false;
            // Commits the edited text to the read-only block and also to the parent window's
            // title, so both show the saved name.
            mTitleEntry.Text = mEditableTitle.Text;
            mParentWindow.Title = mEditableTitle.Text;
        }

        void TitlePanelOperations.ITitlePanel.UpdateButtonsVisibility(
            bool isEditButtonVisible,
            bool isSaveButtonVisible,
            bool isCancelButtonVisible)
        {
            mEditButton.IsVisible = isEditButtonVisible;
            mSaveButton.IsVisible = isSaveButtonVisible;
            mCancelButton.IsVisible = isCancelButtonVisible;
        }

        void TitlePanelOperations.ITitlePanel.EnableSaveButton()
        {
            mSaveButton.IsEnabled = true;
        }

        void TitlePanelOperations.ITitlePanel.DisableSaveButton()
        {
            mSaveButton.IsEnabled = false;
        }

        void TitleTextBox_TextChanged(string text)
        {
            // Null until Initialize runs, so text set while building or initializing does not
            // reach the operations object.
            if (mOperations != null)
                mOperations.SetTitleDirty();
        }

        void EditTitleButton_Click(object sender, EventArgs e)
        {
            mOperations.EnableEditionMode();
        }

        void SaveTitleButton_Click(object sender, EventArgs e)
        {
            mOperations.UpdateTitle();
        }

        void CancelTitleButton_Click(object sender, EventArgs e)
        {
            mOperations.DiscardChanges();
        }

        void BuildComponents(int reviewStatusId)
        {
            // The read-only title trims with an ellipsis and gets an automatic tooltip, so long
            // titles stay on one line and can still be read in full.
            mTitleEntry = ControlBuilder.TextBlocks.CreateSelectableTextBlockAutoTooltip();
            ControlBuilder.TextBlocks.AddH5Class(mTitleEntry);

            mTitleEntry.FontWeight = FontWeight.SemiBold;
            mTitleEntry.VerticalAlignment = VerticalAlignment.Center;
            mTitleEntry.Margin = new Thickness(8, 0, 5, 0);
            mTitleEntry.TextTrimming = TextTrimming.CharacterEllipsis;

            mEditableTitle = ControlBuilder.TextBoxes.CreateTextBox();
            ControlBuilder.TextBoxes.AddH5Class(mEditableTitle);

            mEditableTitle.FontWeight = FontWeight.SemiBold;
            mEditableTitle.VerticalAlignment = VerticalAlignment.Center;
            // Hidden at start. Only one of the two title controls is visible at a time, toggled by
            // SetTitleEditable and SetTitleReadOnly.
            mEditableTitle.IsVisible = false;
            EventExceptionsCatcher.SetObservableTextProperty(mEditableTitle, TitleTextBox_TextChanged, mEventsTranslator);

            mEditButton = ControlBuilder.Buttons.CreateFlatButton(string.Empty);
            mEditButton.Content = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.Edit), 18);
            mEditButton.Padding = new Thickness(8, 0, 8, 2);
            EventExceptionsCatcher.SetClickEvent(mEditButton, EditTitleButton_Click, mEventsTranslator);

            mSaveButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton));
            EventExceptionsCatcher.SetClickEvent(mSaveButton, SaveTitleButton_Click, mEventsTranslator);
            mSaveButton.Margin = ControlBuilder.Margin.DefaultLeft;

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            EventExceptionsCatcher.SetClickEvent(mCancelButton, CancelTitleButton_Click, mEventsTranslator);
            mCancelButton.Margin = ControlBuilder.Margin.DefaultLeft;

            // Gives save and cancel the same width, so localized labels of different lengths do
            // not make the two buttons differ in size.
            UniformControlWidth.MakeUniformWidths(new Button[]
                {
                    mSaveButton, mCancelButton
                });

            mStatusIcon = new StatusIcon(reviewStatusId);
            mStatusIcon.Margin = new Thickness(10, 0, 20, 0);
            mStatusIcon.HorizontalAlignment = HorizontalAlignment.Left;

            // A plain Panel stacks both title controls in the same cell, so switching visibility
            // swaps them in place without moving the buttons.
            Panel titlePanel = new Panel();
            titlePanel.Children.Add(mTitleEntry);
            titlePanel.Children.Add(mEditableTitle);

            this.AddChildren<Control>(
                null,
                null,
                titlePanel,
                new Control[]
                {
                    mEditButton,
                    mSaveButton,
                    mCancelButton,
                    mStatusIcon
                },
                null,
                default(DockPanelChildrenOrder));
        }

        TitlePanelOperations mOperations;

        TextBlock mTitleEntry;
        TextBox mEditableTitle;
        Button mEditButton;
        Button mSaveButton;
        Button mCancelButton;

        StatusIcon mStatusIcon;
        Window mParentWindow;

        /// <summary>
        /// Shared by every Set and Unset call in this class. Handlers registered through it are
        /// removed through the same instance.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
