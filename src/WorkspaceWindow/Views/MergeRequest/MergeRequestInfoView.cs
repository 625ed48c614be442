/*
 * Shows one merge request at a time out of a list: a clickable title, a line with the owner and
 * destination branch, a status badge and an in-progress status panel. When the list holds more
 * than one entry, arrow buttons and a counter step through it. The constructor builds every
 * control once. SetInfo replaces the list and resets to the first entry, and every change of
 * selection goes through SetSelectedMergeRequest, which rewrites all displayed fields from the
 * chosen entry. The click handlers read mCurrentIndex and mMergeRequests, are registered through
 * one EventExceptionsCatcher, and are removed by Dispose.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;

using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal class MergeRequestInfoView : StackPanel
    {
        /// <summary>
        /// Read-only access to the controls, which BuildComponents creates once and never replaces.
        /// </summary>
        internal Button TitleLink { get { return mTitleLink; } }
        internal TextBlock Details { get { return mDetailsTextBlock; } }
        internal BadgePanel StatusBadge { get { return mStatusBadge; } }
        internal Button LeftArrowButton { get { return mLeftArrowButton; } }
        internal Button RightArrowButton { get { return mRightArrowButton; } }
        internal TextBlock SelectorLabel { get { return mSelectorLabel; } }
        internal InProgressMergeRequestStatusPanel StatusPanel { get { return mStatusPanel; } }

        internal MergeRequestInfoView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            MergeRequestWindowLauncher mergeRequestWindowLauncher)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;

            // BuildComponents fills the readonly control fields through out parameters, which the
            // language allows only inside a constructor. mEventExceptionsCatcher comes from a
            // field initializer, so it already exists when BuildComponents registers the click
            // handlers.
            BuildComponents(
                out mTitleTextBlock,
                out mTitleLink,
                out mDetailsTextBlock,
                out mStatusBadge,
                out mSelectorSection,
                out mLeftArrowButton,
                out mRightArrowButton,
                out mSelectorLabel,
                out mStatusPanel);
        }

        /// <summary>
        /// Expects a non-null list, since Count is read directly. The selector row shows only for
        /// two or more entries. An empty list hides the selector, and because
        /// SetSelectedMergeRequest then returns early, the previous title, details and badge stay
        /// on screen.
        /// </summary>
        internal void SetInfo(List<MergeRequestData> mergeRequests)
        {
            mMergeRequests = mergeRequests;
            mCurrentIndex = 0;

            mSelectorSection.IsVisible = mergeRequests.Count > 1;

            SetSelectedMergeRequest(0);
        }

        /// <summary>
        /// Detaches the three click handlers that BuildComponents registered, using the same
        /// catcher instance. The controls themselves stay in place.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mTitleLink, TitleLink_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mLeftArrowButton, LeftArrowButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRightArrowButton, RightArrowButton_Click);
        }

        /// <summary>
        /// Opens the currently selected merge request with the workspace, repository and launcher
        /// given to the constructor. With no list, or an empty one, it does nothing.
        /// </summary>
        void TitleLink_Click(object sender, RoutedEventArgs e)
        {
            if (mMergeRequests == null || mMergeRequests.Count == 0)
                return;

            CodeReviewsOperations.Open(
                mRepSpec,
                mMergeRequests[mCurrentIndex].Info,
                false,
                null,
                mWkInfo,
                mMergeRequestWindowLauncher);
        }

        /// <summary>
        /// SetSelectedMergeRequest already disables this button at index 0, and this check also
        /// keeps the index from going negative.
        /// </summary>
        void LeftArrowButton_Click(object sender, RoutedEventArgs e)
        {
            if (mCurrentIndex > 0)
                SetSelectedMergeRequest(mCurrentIndex - 1);
        }

        void RightArrowButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last entry: with 3 entries, index 2 is >= 3 - 1, so no move happens.
            if (mMergeRequests == null || mCurrentIndex >= mMergeRequests.Count - 1)
                return;

            SetSelectedMergeRequest(mCurrentIndex + 1);
        }

        /// <summary>
        /// Every selection change passes through here. It stores the index, then refreshes the
        /// counter, arrow states, title, details, badge and status panel from that entry. Callers
        /// must pass an in-range index, because only a null or empty list is checked.
        /// </summary>
        void SetSelectedMergeRequest(int index)
        {
            if (mMergeRequests == null || mMergeRequests.Count == 0)
                return;

            mCurrentIndex = index;

            // The counter is one-based: index 0 of a 3-entry list passes 1 and 3 to the localized
            // format.
            mSelectorLabel.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeRequestSelectorCounter,
                mCurrentIndex + 1,
                mMergeRequests.Count);

            // With 3 entries, index 0 enables only the right arrow, index 1 enables both, and
            // index 2 enables only the left.
            mLeftArrowButton.IsEnabled = mCurrentIndex > 0;
            mRightArrowButton.IsEnabled = mCurrentIndex < mMergeRequests.Count - 1;

            MergeRequestData selected = mMergeRequests[mCurrentIndex];
            ReviewInfo info = selected.Info;

            mTitleTextBlock.Text = info.Title;

            // A missing owner or destination branch name becomes an empty string, so the format
            // still yields text.
            mDetailsTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeRequestByUserToBranch,
                selected.OwnerUserName ?? string.Empty,
                selected.DestinationBranchName ?? string.Empty);

            MergeRequestStatusVisuals.UpdateBadgeStatus(
                mStatusBadge, info.MergeRequestStatus);

            mStatusPanel.SetMergeRequestInfo(info);
        }

        void BuildComponents(
            out TextBlock titleTextBlock,
            out Button titleLink,
            out TextBlock detailsTextBlock,
            out BadgePanel statusBadge,
            out Panel selectorSection,
            out Button leftArrowButton,
            out Button rightArrowButton,
            out TextBlock selectorLabel,
            out InProgressMergeRequestStatusPanel statusPanel)
        {
            Orientation = Orientation.Vertical;

            // The title wraps onto at most two lines and is cut with an ellipsis beyond that.
            titleTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlockAutoTooltip();
            titleTextBlock.FontWeight = FontWeight.SemiBold;
            titleTextBlock.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
            titleTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            titleTextBlock.MaxLines = 2;

            // Putting the title inside a link-styled button makes it clickable; a click opens the
            // selected merge request.
            titleLink = new Button
            {
                Content = titleTextBlock
            };

            AppUiFramework.ControlBuilder.Buttons.SetLinkLabelStyle(titleLink);
            titleLink.HorizontalAlignment = HorizontalAlignment.Left;

            mEventExceptionsCatcher.SetClickEvent(titleLink, TitleLink_Click);

            detailsTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            detailsTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Normal);
            detailsTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.InfoLabelGrey);
            detailsTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            detailsTextBlock.Margin = new Avalonia.Thickness(0, 3, 0, 0);

            statusBadge = new BadgePanel();
            statusBadge.Padding = new Avalonia.Thickness(5, 3);
            statusBadge.HorizontalAlignment = HorizontalAlignment.Left;
            statusBadge.Margin = new Avalonia.Thickness(0, 10, 0, 0);

            Panel separator = AppUiFramework.ControlBuilder.Separators.
                CreateHorizontalSeparator();

            separator.Margin = new Avalonia.Thickness(0, 10, 0, 10);

            statusPanel = InProgressMergeRequestStatusPanel.
                BuildForMergeRequestTooltip();

            // The selector row is built hidden, and SetInfo shows it for lists of more than one
            // entry.
            selectorSection = BuildSelectorSection(
                out leftArrowButton, out rightArrowButton, out selectorLabel);

            selectorSection.Margin = new Avalonia.Thickness(0, 0, 0, 4);

            // The order of the children sets the vertical layout: the right-aligned selector on
            // top, then title, details, badge, separator and status panel.
            Children.Add(selectorSection);
            Children.Add(titleLink);
            Children.Add(detailsTextBlock);
            Children.Add(statusBadge);
            Children.Add(separator);
            Children.Add(statusPanel);
        }

        /// <summary>
        /// Builds the horizontal row of left arrow, counter and right arrow, right-aligned and
        /// hidden at first. The arrows drop padding, margin and minimum height so that
        /// ARROW_BUTTON_SIZE alone fixes their size.
        /// </summary>
        Panel BuildSelectorSection(
            out Button leftArrowButton,
            out Button rightArrowButton,
            out TextBlock selectorLabel)
        {
            leftArrowButton = AppUiFramework.ControlBuilder.Buttons.CreateFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ArrowLeft), null);
            leftArrowButton.VerticalAlignment = VerticalAlignment.Center;
            leftArrowButton.Padding = new Avalonia.Thickness(0);
            leftArrowButton.Margin = new Avalonia.Thickness(0);
            leftArrowButton.MinHeight = 0;
            leftArrowButton.Width = ARROW_BUTTON_SIZE;
            leftArrowButton.Height = ARROW_BUTTON_SIZE;

            mEventExceptionsCatcher.SetClickEvent(leftArrowButton, LeftArrowButton_Click);

            selectorLabel = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            selectorLabel.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Normal);
            selectorLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.InfoLabelGrey);
            selectorLabel.VerticalAlignment = VerticalAlignment.Center;
            selectorLabel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal;

            rightArrowButton = AppUiFramework.ControlBuilder.Buttons.CreateFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ArrowRight), null);
            rightArrowButton.VerticalAlignment = VerticalAlignment.Center;
            rightArrowButton.Padding = new Avalonia.Thickness(0);
            rightArrowButton.Margin = new Avalonia.Thickness(0);
            rightArrowButton.MinHeight = 0;
            rightArrowButton.Width = ARROW_BUTTON_SIZE;
            rightArrowButton.Height = ARROW_BUTTON_SIZE;

            mEventExceptionsCatcher.SetClickEvent(rightArrowButton, RightArrowButton_Click);

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.HorizontalAlignment = HorizontalAlignment.Right;
            panel.IsVisible = false;

            panel.Children.Add(leftArrowButton);
            panel.Children.Add(selectorLabel);
            panel.Children.Add(rightArrowButton);

            return panel;
        }

        /// <summary>
        /// Width and height of each arrow button, in Avalonia's device-independent units.
        /// </summary>
        const double ARROW_BUTTON_SIZE = 18;

        /// <summary>
        /// Index into mMergeRequests of the entry on screen; the arrow handlers keep it between 0
        /// and Count - 1.
        /// </summary>
        int mCurrentIndex;
        List<MergeRequestData> mMergeRequests;
        /// <summary>
        /// Must be the same instance that set the handlers for Dispose to be able to unset them.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly TextBlock mTitleTextBlock;
        readonly Button mTitleLink;
        readonly TextBlock mDetailsTextBlock;
        readonly BadgePanel mStatusBadge;
        readonly Panel mSelectorSection;
        readonly Button mLeftArrowButton;
        readonly Button mRightArrowButton;
        readonly TextBlock mSelectorLabel;
        readonly InProgressMergeRequestStatusPanel mStatusPanel;
        readonly MergeRequestWindowLauncher mMergeRequestWindowLauncher;
        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;
    }
}
