/*
 * Shows a flyout popup where the current reviewer picks one of three code review statuses, adds an
 * optional comment, and saves or cancels. A radio button group drives mSelectedStatus, the save
 * button's label and icon, and a warning panel whose visibility and text come from
 * StatusWarningOperations, fed by SetData. Saving passes the selected status and comment to
 * IStatusPanelOperations. Both save and cancel reset the radio group to mCurrentReviewerStatus,
 * clear the comment and hide the flyout, so the popup reopens showing the stored status rather
 * than an unsaved choice.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Header;

using AvaloniaRadioButtonGroup = AppUiFramework.Controls.RadioButtonGroup;
using AvaloniaEventHandler = System.EventHandler<Avalonia.Interactivity.RoutedEventArgs>;
using EventHandler = System.EventHandler;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal class ReviewStatusPopup : Border, System.IDisposable
    {
        internal AvaloniaRadioButtonGroup ButtonGroup { get { return mButtonGroup; } }
        internal Button SaveButton { get { return mSaveButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal Panel WarningPanel { get { return mWarningPanel; } }
        internal TextBox CommentTextBox { get { return mCommentTextBox; } }

        internal ReviewStatusPopup(Flyout flyout, IStatusPanelOperations statusPanelOperations)
        {
            mFlyout = flyout;
            mStatusPanelOperations = statusPanelOperations;
            mWarningOperations = new StatusWarningOperations();
            BuildComponents();
        }

        /// <summary>
        /// Records the status to restore whenever the popup closes, and checks its radio button.
        /// </summary>
        internal void SetCurrentReviewerStatus(CodeReviewStatus status)
        {
            mCurrentReviewerStatus = status;
            mButtonGroup.CheckRadioButton(GetButtonIndexFromReviewStatus(status));
        }

        /// <summary>
        /// Stores the pending change and question counts that ShouldShowWarning and
        /// GetWarningMessage use on the next radio selection.
        /// </summary>
        internal void SetData(int numOfPendingChanges, int numOfPendingQuestions)
        {
            mWarningOperations.SetData(numOfPendingChanges, numOfPendingQuestions);
        }

        /// <summary>
        /// Unregisters the same click delegates that CreateButtonsArea registered through
        /// mEventExceptionsCatcher, then disposes the radio group.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveButton_Click);
            mButtonGroup.Dispose();
        }

        void System.IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// With no operations object, nothing is saved and the popup stays open with its selection
        /// and comment unchanged.
        /// </summary>
        void SaveButton_Click(object sender, EventArgs e)
        {
            if (mStatusPanelOperations == null)
                return;

            mStatusPanelOperations.UpdateCurrentReviewerStatus(mSelectedStatus, mCommentTextBox.Text);

            ClearViewAndHidePopup();
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            ClearViewAndHidePopup();
        }

        /// <summary>
        /// Checks the button for mCurrentReviewerStatus rather than mSelectedStatus, so a cancelled
        /// or just-saved choice is not kept as the popup's starting state.
        /// </summary>
        void ClearViewAndHidePopup()
        {
            mButtonGroup.CheckRadioButton(GetButtonIndexFromReviewStatus(mCurrentReviewerStatus));
            mCommentTextBox.Text = string.Empty;
            mFlyout.Hide();
        }

        /// <summary>
        /// Runs whenever the checked radio button changes: it maps the index to a status, then
        /// relabels the save button with the checked button's text and matching icon. For example,
        /// checking index 2 gives Reviewed and the MergeRequestReviewed image.
        /// </summary>
        void ButtonGroup_CheckedChanged(object sender, EventArgs e)
        {
            int checkedButtonIndex = mButtonGroup.GetCheckedRadioButtonIndex();
            mSelectedStatus = GetReviewStatusFromButtonIndex(checkedButtonIndex);

            mSaveButton.Content = AppUiFramework.ControlBuilder.Buttons.CreateButtonContent(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveStatusButton, mButtonGroup.GetCheckedRadioButtonText()),
                PlasticImages.GetImage(GetImageFromButtonIndex(checkedButtonIndex), ThemeBrushes.Name.IconHighlighted));


            // The warning text is only replaced when the panel is shown; hiding it leaves the old
            // text in place.
            if (!mWarningOperations.ShouldShowWarning(mSelectedStatus))
            {
                mWarningPanel.IsVisible = false;
                return;
            }

            mWarningPanel.IsVisible = true;
            mWarningTextBlock.Text = mWarningOperations.GetWarningMessage();
        }

        /// <summary>
        /// Lays out the popup at a fixed 300 width. The title and radio buttons go in the first
        /// AddChildren slot, the comment box in the middle slot, and the buttons and warning panel
        /// in the last slot.
        /// </summary>
        void BuildComponents()
        {
            Width = WIDTH;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundTertiary);
            Padding = new Avalonia.Thickness(20);

            var panel = new DockPanel();

            TextBlock title = AppUiFramework.ControlBuilder.TextBlocks.
                CreateSubTitle(PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmChangesTitle));
            title.Margin = new Avalonia.Thickness(0, 0, 0, 10);

            mCommentTextBox = AppUiFramework.ControlBuilder.TextBoxes.CreateTextBoxMultiline(
                PlasticLocalization.GetString(PlasticLocalization.Name.WriteCommentPlaceholder));
            mCommentTextBox.Margin = new Avalonia.Thickness(0, 10);
            mCommentTextBox.MinHeight = COMMENTS_MIN_HEIGHT;
            mCommentTextBox.MaxHeight = COMMENTS_MAX_HEIGHT;

            mWarningPanel = CreateWarningArea();

            panel.AddChildren(
                new Control[] { title, CreateRadioButtonsArea() },
                null,
                mCommentTextBox,
                null,
                new Control[] { CreateButtonsArea(), mWarningPanel });

            Child = panel;
        }

        Control CreateRadioButtonsArea()
        {
            var panel = new StackPanel();

            // The order of these labels and images fixes the indexes 0, 1 and 2 used by the three
            // mapping methods, so reordering them means changing those constants too.
            mButtonGroup = AppUiFramework.ControlBuilder.Buttons.CreateRadioButtonGroup(
                string.Empty,
                new List<string>
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewUnderReview),
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewNeedsRework),
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewReviewed)
                },
                new List<IImage>
                {
                    PlasticImages.GetImage(PlasticImages.Name.MergeRequestUnderReview, ThemeBrushes.Name.IconAccent),
                    PlasticImages.GetImage(PlasticImages.Name.MergeRequestNeedsRework, ThemeBrushes.Name.IconPrimary),
                    PlasticImages.GetImage(PlasticImages.Name.MergeRequestReviewed, ThemeBrushes.Name.IconSuccess)
                });
            mButtonGroup.AddIsCheckedChangedEvent(ButtonGroup_CheckedChanged);

            panel.Children.AddRange(mButtonGroup.RadioButtons);

            return panel;
        }

        /// <summary>
        /// Builds the warning row hidden at first, with the icon in the second slot and the text
        /// block in the middle slot. ButtonGroup_CheckedChanged later toggles the row and fills
        /// mWarningTextBlock.
        /// </summary>
        Panel CreateWarningArea()
        {
            var panel = new DockPanel();
            panel.IsVisible = false;
            panel.Margin = new Avalonia.Thickness(0, 0, 0, 15);

            var warningImage = AppUiFramework.ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.Warn, ThemeBrushes.Name.IconPrimary), 20);
            warningImage.Margin = new Avalonia.Thickness(0, 0, 10, 0);

            mWarningTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mWarningTextBlock.FontSize = 11;

            panel.AddChildren(null,
                warningImage,
                mWarningTextBlock,
                null,
                null);


            return panel;
        }

        Panel CreateButtonsArea()
        {
            var panel = new StackPanel();
            panel.Orientation = Avalonia.Layout.Orientation.Horizontal;
            panel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;

            mCancelButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            // IsCancel lets the Escape key trigger this button, so Escape goes through the same
            // reset-and-hide path as a click.
            mCancelButton.IsCancel = true;
            mCancelButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            // The starting label and icon match the Under Review option at index 0.
            // ButtonGroup_CheckedChanged replaces them once a selection is made.
            mSaveButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SaveStatusButton,
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewUnderReview)),
                    PlasticImages.GetImage(PlasticImages.Name.MergeRequestUnderReview, ThemeBrushes.Name.IconHighlighted));

            mEventExceptionsCatcher.SetClickEvent(mSaveButton, SaveButton_Click);

            panel.Children.Add(mCancelButton);
            panel.Children.Add(mSaveButton);

            return panel;
        }

        /// <summary>
        /// Any status outside the three handled ones maps to the rework-required button, index 1.
        /// </summary>
        static int GetButtonIndexFromReviewStatus(CodeReviewStatus status)
        {
            switch (status)
            {
                case CodeReviewStatus.UnderReview: return UNDER_REVIEW_BUTTON_INDEX;
                case CodeReviewStatus.ReworkRequired: return REWORK_REQUIRED_BUTTON_INDEX;
                case CodeReviewStatus.Reviewed: return REVIEWED_BUTTON_INDEX;
            }

            return REWORK_REQUIRED_BUTTON_INDEX;
        }

        /// <summary>
        /// Any index outside 0 to 2 maps to ReworkRequired, the same fallback
        /// GetButtonIndexFromReviewStatus uses.
        /// </summary>
        static CodeReviewStatus GetReviewStatusFromButtonIndex(int index)
        {
            switch (index)
            {
                case UNDER_REVIEW_BUTTON_INDEX: return CodeReviewStatus.UnderReview;
                case REWORK_REQUIRED_BUTTON_INDEX: return CodeReviewStatus.ReworkRequired;
                case REVIEWED_BUTTON_INDEX: return CodeReviewStatus.Reviewed;
            }

            return CodeReviewStatus.ReworkRequired;
        }

        /// <summary>
        /// Returns the image name for each radio index. Unknown indexes fall back to the
        /// needs-rework image, so the icon agrees with the status fallback.
        /// </summary>
        static PlasticImages.Name GetImageFromButtonIndex(int index)
        {
            switch (index)
            {
                case UNDER_REVIEW_BUTTON_INDEX: return PlasticImages.Name.MergeRequestUnderReview;
                case REWORK_REQUIRED_BUTTON_INDEX: return PlasticImages.Name.MergeRequestNeedsRework;
                case REVIEWED_BUTTON_INDEX: return PlasticImages.Name.MergeRequestReviewed;
            }

            return PlasticImages.Name.MergeRequestNeedsRework;
        }

        readonly Flyout mFlyout;
        readonly IStatusPanelOperations mStatusPanelOperations;
        readonly StatusWarningOperations mWarningOperations;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();


        /// <summary>
        /// mCurrentReviewerStatus is the saved status to restore on close, and mSelectedStatus is
        /// the pending choice that Save sends.
        /// </summary>
        CodeReviewStatus mCurrentReviewerStatus;
        CodeReviewStatus mSelectedStatus;

        TextBlock mWarningTextBlock;
        Panel mWarningPanel;
        AvaloniaRadioButtonGroup mButtonGroup;
        TextBox mCommentTextBox;
        Button mCancelButton;
        Button mSaveButton;

        /// <summary>
        /// These must match the positions of the labels and images passed to
        /// CreateRadioButtonGroup.
        /// </summary>
        const int UNDER_REVIEW_BUTTON_INDEX = 0;
        const int REWORK_REQUIRED_BUTTON_INDEX = 1;
        const int REVIEWED_BUTTON_INDEX = 2;

        const int WIDTH = 300;
        /// <summary>
        /// Height bounds for the multiline comment box, in device-independent units.
        /// </summary>
        const int COMMENTS_MIN_HEIGHT = 60;
        const int COMMENTS_MAX_HEIGHT = 100;
    }
}
