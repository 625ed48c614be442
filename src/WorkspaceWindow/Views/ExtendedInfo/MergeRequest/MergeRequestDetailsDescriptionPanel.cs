/*
 * Shows a merge request's description either read-only or in an edit box, and keeps unsaved edits
 * for each review across review switches. SetReviewInfo and Clear first store any edit in progress
 * as a draft keyed by the current review's GUID. A DescriptionPanelOperations instance then drives
 * the panel back through the IDescriptionPanel callbacks. SetDescription passes the loaded
 * description to that instance, then reopens edit mode with a stored draft if one exists. While a
 * save is pending, mReviewInfoBeingSaved lets a late result remove the draft that was stored for
 * the saved review.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using static Codice.Client.Common.GuiMessage;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using static PlasticGui.WorkspaceWindow.MergeRequest.Conversation.DescriptionPanelOperations;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.MergeRequest
{
    internal class MergeRequestDetailsDescriptionPanel : DockPanel, IDescriptionPanel
    {
        internal Button EditButton { get { return mEditButton; } }
        internal Button SaveButton { get { return mSaveButton; } }
        internal SelectableTextBlock DescriptionTextBlock { get { return mDescriptionTextBlock; } }
        internal TextBox DescriptionTextBox { get { return mDescriptionTextBox; } }

        internal MergeRequestDetailsDescriptionPanel(IGuiMessage guiMessage)
        {
            mGuiMessage = guiMessage;

            BuildComponents(
                out mEditButton,
                out mSaveButton,
                out mCancelButton,
                out mDescriptionTextBlock,
                out mDescriptionScroller,
                out mDescriptionTextBox);
        }

        internal void SetReviewInfo(RepositorySpec repSpec, ReviewInfo reviewInfo)
        {
            // Must run before mReviewInfo is overwritten, because the draft is keyed by the
            // outgoing review's GUID and read from the text box.
            PersistDescriptionDraftIfNeeded();
            mReviewInfo = reviewInfo;

            mOperations = new DescriptionPanelOperations(
                this, mGuiMessage, repSpec, reviewInfo.Id);

            ExitEditMode();

            // ExitEditMode just showed the Edit button, so it is hidden again until a description
            // is loaded for the new review.
            mEditButton.IsVisible = false;
            mDescriptionTextBlock.Text = string.Empty;
        }

        /// <summary>
        /// Does nothing until SetReviewInfo has created the operations object. Initialize runs
        /// before the draft restore, so any restored edit starts after the loaded description has
        /// been handed over.
        /// </summary>
        internal void SetDescription(ConversationComment description)
        {
            if (mOperations == null)
                return;

            mOperations.Initialize(description);
            TryRestoreDescriptionDraft();
        }

        internal void Clear()
        {
            PersistDescriptionDraftIfNeeded();
            mReviewInfo = null;

            // With no operations object, the button handlers and SetDescription do nothing until
            // the next SetReviewInfo call.
            mOperations = null;
            ExitEditMode();

            mEditButton.IsVisible = false;
            mDescriptionTextBlock.Text = string.Empty;
        }

        /// <summary>
        /// Detaches the three click handlers that BuildHeaderArea registered through
        /// mEventExceptionsCatcher.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mEditButton, EditButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        string IDescriptionPanel.GetDescription()
        {
            // A null text in the box is returned as an empty string.
            return mDescriptionTextBox.Text ?? string.Empty;
        }

        void IDescriptionPanel.ShowNoDescriptionPanel()
        {
            ExitEditMode();
            SetDescriptionText(string.Empty);
        }

        void IDescriptionPanel.ShowDescriptionPanel(ConversationComment description)
        {
            // A description that belongs to another review, or that arrives after Clear, is not
            // displayed. It is only used to drop the draft of a review whose save was pending.
            if (mReviewInfo == null || description.Info.ReviewId != mReviewInfo.Id)
            {
                DiscardSavedDescriptionDraft(description.Info.ReviewId);
                return;
            }

            // The save for the displayed review has completed, so no save is pending any more.
            if (mReviewInfoBeingSaved != null && mReviewInfoBeingSaved.Id == description.Info.ReviewId)
                mReviewInfoBeingSaved = null;

            ExitEditMode();
            SetDescriptionText(description.GetText());
        }

        void IDescriptionPanel.ShowAddDescriptionPanel(string description)
        {
            // A null description is replaced by an empty string before entering edit mode.
            EnterEditMode(description ?? string.Empty);
        }

        void IDescriptionPanel.EnableButtons()
        {
            // Only Save and Cancel are toggled here. The Edit button's visibility is set by the
            // edit-mode switches.
            mSaveButton.IsEnabled = true;
            mCancelButton.IsEnabled = true;
        }

        void IDescriptionPanel.DisableButtons()
        {
            mSaveButton.IsEnabled = false;
            mCancelButton.IsEnabled = false;
        }

        void EditButton_Click(object sender, EventArgs args)
        {
            mOperations?.EditDescription();
        }

        void SaveButton_Click(object sender, EventArgs args)
        {
            // Records the review before the update starts, so a later ShowDescriptionPanel can
            // match the result by review Id even if the displayed review has changed meanwhile.
            mReviewInfoBeingSaved = mReviewInfo;
            mOperations?.UpdateDescription();
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            mOperations?.DiscardChanges();
        }

        /// <summary>
        /// Swaps the read-only scroller for the text box and Edit for Save and Cancel. mbIsEditing
        /// is the flag PersistDescriptionDraftIfNeeded checks to decide whether a draft exists.
        /// </summary>
        void EnterEditMode(string text)
        {
            mbIsEditing = true;
            mDescriptionScroller.IsVisible = false;
            mDescriptionTextBox.IsVisible = true;

            mEditButton.IsVisible = false;
            mSaveButton.IsVisible = true;
            mCancelButton.IsVisible = true;

            mDescriptionTextBox.Text = text;

            // The call is not awaited, so selection and focus happen after this method returns.
            mDescriptionTextBox.SelectAllAndFocusAsync();
        }

        void ExitEditMode()
        {
            mbIsEditing = false;
            mDescriptionScroller.IsVisible = true;
            mDescriptionTextBox.IsVisible = false;

            mEditButton.IsVisible = true;
            mSaveButton.IsVisible = false;
            mCancelButton.IsVisible = false;
        }

        /// <summary>
        /// A null or empty description shows the localized placeholder in italics. Any other text
        /// is shown unchanged in normal style.
        /// </summary>
        void SetDescriptionText(string description)
        {
            bool isEmpty = string.IsNullOrEmpty(description);
            mDescriptionTextBlock.Text = isEmpty
                ? PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoDescribeAvailable)
                : description;

            mDescriptionTextBlock.FontStyle = isEmpty ?
                FontStyle.Italic : FontStyle.Normal;
        }

        /// <summary>
        /// Only an edit in progress is stored. A later draft for the same GUID replaces the earlier
        /// one.
        /// </summary>
        void PersistDescriptionDraftIfNeeded()
        {
            if (!mbIsEditing || mReviewInfo == null)
                return;

            mDescriptionDrafts[mReviewInfo.GUID] = mDescriptionTextBox.Text ?? string.Empty;
        }

        /// <summary>
        /// Example: the user saves review A, then switches to B, which stores A's text as a draft.
        /// When A's description arrives, its Id matches mReviewInfoBeingSaved, so A's draft is
        /// removed instead of being restored on the next visit.
        /// </summary>
        void DiscardSavedDescriptionDraft(long savedReviewId)
        {
            if (mReviewInfoBeingSaved == null || mReviewInfoBeingSaved.Id != savedReviewId)
                return;

            mDescriptionDrafts.Remove(mReviewInfoBeingSaved.GUID);
            mReviewInfoBeingSaved = null;
        }

        /// <summary>
        /// Removing the draft before applying it means it is restored at most once. EditDescription
        /// runs first and the draft is written afterwards, so the draft replaces whatever text that
        /// call put in the box.
        /// </summary>
        void TryRestoreDescriptionDraft()
        {
            if (mReviewInfo == null || mOperations == null)
                return;

            string draft;
            if (!mDescriptionDrafts.TryGetValue(mReviewInfo.GUID, out draft))
                return;

            mDescriptionDrafts.Remove(mReviewInfo.GUID);
            mOperations.EditDescription();
            mDescriptionTextBox.Text = draft;
        }

        void BuildComponents(
            out Button editButton,
            out Button saveButton,
            out Button cancelButton,
            out SelectableTextBlock descriptionTextBlock,
            out ScrollViewer descriptionScroller,
            out TextBox descriptionTextBox)
        {
            Margin = new Thickness(10, 0, 10, 10);

            DockPanelExtensions.AddChildren(this,
                BuildHeaderArea(out editButton, out saveButton, out cancelButton),
                null,
                BuildDescriptionArea(out descriptionTextBlock, out descriptionScroller, out descriptionTextBox));
        }

        DockPanel BuildHeaderArea(
            out Button editButton, out Button saveButton, out Button cancelButton)
        {
            var headerArea = new DockPanel();

            var textBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Description));
            textBlock.FontWeight = FontWeight.Bold;
            textBlock.Margin = new Thickness(0, 3);
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            editButton = BuildHeaderButton(PlasticLocalization.Name.Edit);
            mEventExceptionsCatcher.SetClickEvent(editButton, EditButton_Click);

            saveButton = BuildHeaderButton(PlasticLocalization.Name.ButtonSave);
            mEventExceptionsCatcher.SetClickEvent(saveButton, SaveButton_Click);

            cancelButton = BuildHeaderButton(PlasticLocalization.Name.ButtonCancel);
            cancelButton.Margin = new Thickness(5, 0, 0, 0);
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Click);

            DockPanelExtensions.AddChildren(
                headerArea,
                null,
                new Control[] { textBlock },
                null,
                new Control[] { editButton, saveButton, cancelButton },
                null);

            return headerArea;
        }

        /// <summary>
        /// Both views share one Grid cell, and the edit-mode switches make only one of them visible
        /// at a time. Read-only text wraps and scrolls beyond DESCRIPTION_MAX_HEIGHT (100). The
        /// edit box has a fixed height of EDIT_TEXTAREA_HEIGHT (90).
        /// </summary>
        static Panel BuildDescriptionArea(
            out SelectableTextBlock descriptionTextBlock,
            out ScrollViewer descriptionScroller,
            out TextBox descriptionTextBox)
        {
            var descriptionArea = new Grid();

            descriptionTextBlock = TextBlocks.CreateSelectableTextBlock();
            descriptionTextBlock.TextWrapping = TextWrapping.Wrap;

            descriptionScroller = new ScrollViewer();
            descriptionScroller.MinWidth = 100;
            descriptionScroller.MaxHeight = DESCRIPTION_MAX_HEIGHT;
            descriptionScroller.Content = descriptionTextBlock;
            descriptionScroller.Margin = ControlBuilder.Margin.DefaultVertical;

            descriptionTextBox = TextBoxes.CreateTextBoxMultiline(string.Empty);
            descriptionTextBox.Height = EDIT_TEXTAREA_HEIGHT;
            descriptionTextBox.VerticalAlignment = VerticalAlignment.Top;
            descriptionTextBox.IsVisible = false;
            descriptionTextBox.Margin = ControlBuilder.Margin.DefaultVertical;

            descriptionArea.Children.Add(descriptionScroller);
            descriptionArea.Children.Add(descriptionTextBox);
            return descriptionArea;
        }

        /// <summary>
        /// Each header button starts hidden, and EnterEditMode or ExitEditMode decides which ones
        /// appear.
        /// </summary>
        static Button BuildHeaderButton(PlasticLocalization.Name text)
        {
            Button button = Buttons.CreateButton(PlasticLocalization.GetString(text));

            button.VerticalAlignment = VerticalAlignment.Center;
            button.MinHeight = 0;
            button.Padding = new Thickness(8, 2);
            button.IsVisible = false;

            return button;
        }

        readonly Button mEditButton;
        readonly Button mSaveButton;
        readonly Button mCancelButton;
        readonly SelectableTextBlock mDescriptionTextBlock;

        readonly ScrollViewer mDescriptionScroller;
        readonly TextBox mDescriptionTextBox;

        bool mbIsEditing;

        /// <summary>
        /// Unsaved edit text for each review GUID, kept across review switches for as long as the
        /// panel exists.
        /// </summary>
        readonly Dictionary<Guid, string> mDescriptionDrafts = new();

        ReviewInfo mReviewInfo;
        /// <summary>
        /// The review whose save was started from the Save button and whose result has not yet come
        /// back through ShowDescriptionPanel.
        /// </summary>
        ReviewInfo mReviewInfoBeingSaved;

        readonly IGuiMessage mGuiMessage;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        DescriptionPanelOperations mOperations;

        const int EDIT_TEXTAREA_HEIGHT = 90;
        const int DESCRIPTION_MAX_HEIGHT = 100;
    }
}
