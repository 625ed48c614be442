/*
 * Provides the flyout content in which a reviewer picks a new review status, adds an optional
 * comment and saves it. The three radio buttons map to CodeReviewStatus values through fixed
 * indexes. Each selection change updates mSelectedStatus, rewrites the save button's label and
 * icon, and asks StatusWarningOperations whether to show a warning, based on the pending counts
 * supplied through SetData. Saving sends the selection and comment to IStatusPanelOperations. Both
 * save and cancel then restore the radio selection to the last status given to
 * SetCurrentReviewerStatus, clear the comment and hide the flyout.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Avalonia.Interactivity;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Header;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Header
{
    internal class StatusPopup : Border, IDisposable
    {
        /// <summary>
        /// The flyout is kept so the popup can hide itself, and the warning logic gets its own
        /// StatusWarningOperations instance.
        /// </summary>
        internal StatusPopup(
            Flyout flyout,
            IStatusPanelOperations statusPanelOperations)
        {
            mFlyout = flyout;
            mStatusPanelOperations = statusPanelOperations;
            mWarningOperations = new StatusWarningOperations();

            BuildComponents();
        }

        internal RadioButtonGroup ButtonGroup { get { return mButtonGroup; } }
        internal Button SaveButton { get { return mSaveButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal Panel WarningPanel { get { return mWarningPanel; } }
        internal TextBox CommentTextBox { get { return mCommentTextBox; } }

        /// <summary>
        /// Records the status that the popup returns to on save or cancel, and checks its radio
        /// button. Statuses other than the three handled map to the rework-required button.
        /// </summary>
        internal void SetCurrentReviewerStatus(CodeReviewStatus status)
        {
            mCurrentReviewerStatus = status;

            mButtonGroup.CheckRadioButton(GetButtonIndexFromReviewStatus(status));
        }

        /// <summary>
        /// Only stores the counts; a warning appears or disappears at the next selection change,
        /// not at this call.
        /// </summary>
        internal void SetData(
            int numOfPendingChanges,
            int numOfPendingQuestions)
        {
            mWarningOperations.SetData(numOfPendingChanges, numOfPendingQuestions);
        }

        /// <summary>
        /// Removes the save and cancel handlers through the same translator that added them, then
        /// disposes the radio group.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveButton_Click, mEventsTranslator);

            mButtonGroup.Dispose();
        }

        /// <summary>
        /// The explicit interface implementation forwards to the internal Dispose, so both ways of
        /// disposing do the same cleanup.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// With no operations object the click does nothing at all: the flyout stays open and the
        /// comment is kept.
        /// </summary>
        void SaveButton_Click(object sender, EventArgs e)
        {
            if (mStatusPanelOperations == null)
                return;

            mStatusPanelOperations.UpdateCurrentReviewerStatus(
                mSelectedStatus, mCommentTextBox.Text);

            // mCurrentReviewerStatus is not changed here, so the radio selection goes back to the
            // last value passed to SetCurrentReviewerStatus until the owner calls it again.
            ClearViewAndHidePopup();
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            ClearViewAndHidePopup();
        }

        /// <summary>
        /// Checking the radio button here can change the selection shown, and the comment is
        /// emptied before the flyout closes.
        /// </summary>
        void ClearViewAndHidePopup()
        {
            mButtonGroup.CheckRadioButton(GetButtonIndexFromReviewStatus(mCurrentReviewerStatus));

            mCommentTextBox.Text = string.Empty;
            mFlyout.Hide();
        }

        /// <summary>
        /// For example, checking index 1 sets mSelectedStatus to Rejected, labels the save button
        /// with the rework-required text and its danger icon, and then shows the warning panel only
        /// if StatusWarningOperations says that status needs one.
        /// </summary>
        void ButtonGroup_CheckedChanged(object sender, EventArgs e)
        {
            int newCheckedButtonIndex = mButtonGroup.GetCheckedRadioButtonIndex();

            mSelectedStatus = GetReviewStatusFromButtonIndex(newCheckedButtonIndex);

            mSaveButton.Content = ControlBuilder.Buttons.CreateButtonContent(
                PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusButton,
                mButtonGroup.GetCheckedRadioButtonText()),
                PlasticImages.GetImage(
                    GetImageFromButtonIndex(newCheckedButtonIndex),
                    ThemeBrushes.Name.PrimaryButtonIcon));

            // When no warning is needed the panel is hidden and the previous warning text is left
            // as it was; the text is rewritten only when the panel is shown.
            if (!mWarningOperations.ShouldShowWarning(mSelectedStatus))
            {
                mWarningPanel.IsVisible = false;
                return;
            }

            mWarningPanel.IsVisible = true;
            mWarningTextBlock.Text = mWarningOperations.GetWarningMessage();
        }

        /// <summary>
        /// Fixes the width at WIDTH. The header and radio buttons, the comment box, and the
        /// save/cancel row with the warning panel are each placed in their own slots of the dock
        /// panel.
        /// </summary>
        void BuildComponents()
        {
            Width = WIDTH;

            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.SecondaryBgr);
            Padding = new Thickness(20);

            DockPanel container = new DockPanel();

            TextBlock ratingText =
                ControlBuilder.TextBlocks.CreateSubTitle(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusPopupHeader));

            ratingText.Margin = new Thickness(0, 0, 0, 10);

            mCommentTextBox = ControlBuilder.TextBoxes
                .CreateTextBoxMultiline(PlasticLocalization.GetString(PlasticLocalization.Name.ReviewCommentsPlaceholder));

            mCommentTextBox.Margin = ControlBuilder.Margin.DefaultVertical;
            mCommentTextBox.Margin = new Thickness(0, 10);
            mCommentTextBox.MinHeight = COMMENTS_MIN_HEIGHT;
            mCommentTextBox.MaxHeight = COMMENTS_MAX_HEIGHT;

            mWarningPanel = CreateWarningArea();

            container
                .AddChildren(
                    new Control[] { ratingText, CreateRadioButtonsArea() }, null,
                    mCommentTextBox, null, new Panel[] { CreateButtonsArea(), mWarningPanel });

            Child = container;
        }

        Control CreateRadioButtonsArea()
        {
            StackPanel panel = new StackPanel();

            // The order of this list sets the indexes: 0 is under review, 1 rework required and 2
            // reviewed. The image list must keep the same order.
            mButtonGroup = ControlBuilder.Buttons.CreateRadioButtonGroup(
                string.Empty,
                new List<string>
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusUnderReview),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusReworkRequired),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusReviewed)
                },
                new List<IImage>
                {
                    PlasticImages.GetImage(PlasticImages.Name.StatusWarning, ThemeBrushes.Name.FontPrimary),
                    PlasticImages.GetImage(PlasticImages.Name.StatusDanger, ThemeBrushes.Name.Error),
                    PlasticImages.GetImage(PlasticImages.Name.StatusOk, ThemeBrushes.Name.Ok)
                });

            // The handler is hooked up after the group is built, so it fires only for later
            // changes.
            mButtonGroup.AddIsCheckedChangedEvent(
                ButtonGroup_CheckedChanged);

            panel.Children.AddRange(mButtonGroup.RadioButtons);
            return panel;
        }

        /// <summary>
        /// The panel starts hidden; ButtonGroup_CheckedChanged toggles it and fills
        /// mWarningTextBlock.
        /// </summary>
        Panel CreateWarningArea()
        {
            DockPanel warningPanel = new DockPanel();

            warningPanel.IsVisible = false;
            warningPanel.Margin = new Thickness(0, 0, 0, 15);

            Image warningImage = ControlBuilder.Images.CreateImage(PlasticImages.GetImage(
                    PlasticImages.Name.IconWarning, ThemeBrushes.Name.Error), 20);

            warningImage.Margin = new Thickness(0, 0, 10, 0);
            mWarningTextBlock = ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mWarningTextBlock.FontSize = 11;

            warningPanel.AddChildren(null, warningImage, mWarningTextBlock, null, null);

            return warningPanel;
        }

        Panel CreateButtonsArea()
        {
            StackPanel panel = new StackPanel();

            panel.Orientation = Orientation.Horizontal;
            panel.HorizontalAlignment = HorizontalAlignment.Right;

            mCancelButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.CancelButton));

            // IsCancel lets the Escape key trigger this button.
            mCancelButton.IsCancel = true;
            mCancelButton.Margin = ControlBuilder.Margin.DefaultRight;

            EventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click, mEventsTranslator);

            // The initial label and icon match the under-review button, index 0. The first checked
            // change replaces them.
            mSaveButton = ControlBuilder.Buttons.CreatePrimaryButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.ReviewStatusButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusUnderReview)),
                PlasticImages.GetImage(PlasticImages.Name.StatusWarning, ThemeBrushes.Name.PrimaryButtonIcon));

            EventExceptionsCatcher.SetClickEvent(mSaveButton, SaveButton_Click, mEventsTranslator);

            panel.Children.Add(mCancelButton);
            panel.Children.Add(mSaveButton);

            return panel;
        }

        /// <summary>
        /// Any status other than the three named falls back to the rework-required index.
        /// </summary>
        static int GetButtonIndexFromReviewStatus(CodeReviewStatus status)
        {
            switch (status)
            {
                case CodeReviewStatus.UnderReview:
                    return UNDER_REVIEW_BUTTON_INDEX;
                case CodeReviewStatus.Rejected:
                    return REWORK_REQUIRED_BUTTON_INDEX;
                case CodeReviewStatus.Approved:
                    return REVIEWED_BUTTON_INDEX;
                default:
                    return REWORK_REQUIRED_BUTTON_INDEX;
            }
        }

        /// <summary>
        /// This is the reverse of GetButtonIndexFromReviewStatus. An index outside 0 to 2, such as
        /// the value for no checked button, if the group reports one, becomes Rejected.
        /// </summary>
        static CodeReviewStatus GetReviewStatusFromButtonIndex(int index)
        {
            switch (index)
            {
                case UNDER_REVIEW_BUTTON_INDEX:
                    return CodeReviewStatus.UnderReview;
                case REWORK_REQUIRED_BUTTON_INDEX:
                    return CodeReviewStatus.Rejected;
                case REVIEWED_BUTTON_INDEX:
                    return CodeReviewStatus.Approved;
                default:
                    return CodeReviewStatus.Rejected;
            }
        }

        /// <summary>
        /// Must follow the same index order as the image list in CreateRadioButtonsArea so that the
        /// save button icon matches the checked button.
        /// </summary>
        static PlasticImages.Name GetImageFromButtonIndex(int index)
        {
            switch (index)
            {
                case UNDER_REVIEW_BUTTON_INDEX:
                    return PlasticImages.Name.StatusWarning;
                case REWORK_REQUIRED_BUTTON_INDEX:
                    return PlasticImages.Name.StatusDanger;
                case REVIEWED_BUTTON_INDEX:
                    return PlasticImages.Name.StatusOk;
                default:
                    return PlasticImages.Name.StatusDanger;
            }
        }

        RadioButtonGroup mButtonGroup;
        TextBox mCommentTextBox;
        Button mCancelButton;
        Button mSaveButton;

        TextBlock mWarningTextBlock;
        Panel mWarningPanel;
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        readonly Flyout mFlyout;
        readonly IStatusPanelOperations mStatusPanelOperations;

        readonly StatusWarningOperations mWarningOperations;

        /// <summary>
        /// mCurrentReviewerStatus is the confirmed status that save and cancel restore.
        /// mSelectedStatus is the pending choice that the save button sends.
        /// </summary>
        CodeReviewStatus mCurrentReviewerStatus;
        CodeReviewStatus mSelectedStatus;

        /// <summary>
        /// These indexes follow the order of the radio button list, and they differ from
        /// StatusIcon's ids for reviewed and rework required.
        /// </summary>
        const int UNDER_REVIEW_BUTTON_INDEX = 0;
        const int REWORK_REQUIRED_BUTTON_INDEX = 1;
        const int REVIEWED_BUTTON_INDEX = 2;
        const int WIDTH = 300;
        const int COMMENTS_MIN_HEIGHT = 60;
        const int COMMENTS_MAX_HEIGHT = 100;
    }
}
