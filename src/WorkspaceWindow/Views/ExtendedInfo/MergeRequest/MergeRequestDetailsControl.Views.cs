/*
 * Two Avalonia panels that show a summary of a code review or merge request: a header with a
 * status icon, a title link, a branches line, owner and date, status badges and counters, and a
 * reviewers list with an empty-state message. The header is filled in two steps. SetReviewInfo
 * stores the repository spec and review, clears the resolved fields and fills the title, date,
 * badges and counts. SetResolvedInfo later supplies the reviewed object, the branches line and the
 * owner. Each panel builds its child controls once in its constructor and exposes them through
 * read-only properties.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Theme;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using static PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ReviewersPanel;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.MergeRequest
{
    /// <summary>
    /// Header of the details view; its title link opens the review window only after both
    /// SetReviewInfo and SetResolvedInfo have supplied data.
    /// </summary>
    internal class MergeRequestDetailsHeaderPanel : DockPanel
    {
        internal RepObjectLinkLabel TitleLinkLabel { get { return mTitleLinkLabel; } }
        internal SelectableTextBlock BranchesTextBlock { get { return mBranchesTextBlock; } }
        internal SelectableTextBlock OwnerTextBlock { get { return mOwnerTextBlock; } }
        internal SelectableTextBlock DateTextBlock { get { return mDateTextBlock; } }
        internal BadgePanel MergeRequestStatusBadge { get { return mMergeRequestStatusBadge; } }
        internal BadgePanel ReviewStatusBadge { get { return mReviewStatusBadge; } }
        internal CommentCountPanel CommentsCount { get { return mCommentsCount; } }
        internal CommentCountPanel UnresolvedIssuesCount { get { return mUnresolvedIssuesCount; } }

        /// <summary>
        /// Child controls are created through out parameters so that the readonly fields can be
        /// assigned here in the constructor.
        /// </summary>
        internal MergeRequestDetailsHeaderPanel(
            WorkspaceInfo wkInfo,
            ILaunchCodeReviewWindow mergeRequestWindowLauncher)
        {
            mWkInfo = wkInfo;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;
            
            BuildComponents(
                out mStatusIcon,
                out mTitleLinkLabel,
                out mBranchesTextBlock,
                out mOwnerTextBlock,
                out mDateTextBlock,
                out mMergeRequestStatusBadge,
                out mReviewStatusBadge,
                out mCommentsCount,
                out mUnresolvedIssuesCount);
        }

        /// <summary>
        /// Clearing the resolved info first keeps branches and owner from a previously shown review
        /// off screen. It also nulls the reviewed object, so clicking the title does nothing until
        /// SetResolvedInfo runs for this review.
        /// </summary>
        internal void SetReviewInfo(
            RepositorySpec repSpec,
            ReviewInfo reviewInfo)
        {
            mRepSpec = repSpec;
            mReviewInfo = reviewInfo;

            ClearResolvedInfo();

            UpdateStatusVisuals(reviewInfo);

            mTitleLinkLabel.SetTextWithPrefix(
                reviewInfo.IsMergeRequest ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestTitle) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewTitle),
                reviewInfo.Title);

            mDateTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.CreationDate,
                RepObjectPropertiesView.GetCreationDateString(reviewInfo));

            // Negative counts are clamped to zero before summing. For example, -1 unanswered
            // questions and 2 unresolved changes show 2 unresolved issues, not 1.
            mCommentsCount.Update(Math.Max(0, reviewInfo.UserCommentsCount));
            mUnresolvedIssuesCount.Update(
                Math.Max(0, reviewInfo.UnansweredQuestionsCount) +
                Math.Max(0, reviewInfo.UnresolvedChangesCount));
        }

        /// <summary>
        /// Second step of filling the header; it overwrites the fields that ClearResolvedInfo
        /// emptied.
        /// </summary>
        internal void SetResolvedInfo(
            string ownerUserName,
            RepObjectInfo reviewedObject,
            string destinationBranchName)
        {
            mReviewedObject = reviewedObject;

            string sourceName = CodeReviewsOperations.GetSourceName(
                reviewedObject);

            // With source "main/task" and destination "main", the line reads "main/task → main". A
            // null or empty destination shows the source name alone.
            mBranchesTextBlock.Text = string.IsNullOrEmpty(destinationBranchName) ?
                sourceName :
                sourceName + " → " + destinationBranchName;

            // The branches line is hidden only when the resulting text is empty, so no blank row
            // takes up space.
            mBranchesTextBlock.IsVisible = !string.IsNullOrEmpty(mBranchesTextBlock.Text);

            mOwnerTextBlock.Text = ownerUserName;
        }

        /// <summary>
        /// Visibility is set back to true so that a branches line hidden for a previous review can
        /// reappear. Its text stays empty until SetResolvedInfo runs.
        /// </summary>
        internal void ClearResolvedInfo()
        {
            mReviewedObject = null;
            mBranchesTextBlock.Text = string.Empty;
            mBranchesTextBlock.IsVisible = true;
            mOwnerTextBlock.Text = string.Empty;
        }

        /// <summary>
        /// Re-applies the icon and badges for the stored review. Before SetReviewInfo has run there
        /// is nothing to redraw, so it returns.
        /// </summary>
        internal void RefreshThemeColors()
        {
            if (mReviewInfo == null)
                return;

            UpdateStatusVisuals(mReviewInfo);
        }

        internal void Dispose()
        {
            mTitleLinkLabel.Dispose();
        }

        /// <summary>
        /// Any of the three values may still be missing while the header is only partly filled; the
        /// click is then ignored.
        /// </summary>
        void TitleLink_Click(object sender, RoutedEventArgs e)
        {
            if (mRepSpec == null || mReviewInfo == null || mReviewedObject == null)
                return;

            mMergeRequestWindowLauncher.Show(
                mWkInfo,
                mRepSpec,
                mReviewInfo,
                mReviewedObject,
                false);
        }

        /// <summary>
        /// Passed to the title link label as a callback. It yields an empty string until
        /// SetReviewInfo has stored a repository and review.
        /// </summary>
        string GetMergeRequestPlasticLink()
        {
            if (mRepSpec == null || mReviewInfo == null)
                return string.Empty;

            return GetCodeReviewPlasticLink.From(
                mRepSpec, mReviewInfo.Id, false, mReviewInfo.IsMergeRequest);
        }

        /// <summary>
        /// Shared by SetReviewInfo and RefreshThemeColors. The merge request badge is hidden for
        /// plain code reviews. The numeric StatusId is narrowed to a byte before being cast to
        /// CodeReviewStatus.
        /// </summary>
        void UpdateStatusVisuals(ReviewInfo reviewInfo)
        {
            mStatusIcon.Source = MergeRequestStatusVisuals.GetIcon(
                reviewInfo.MergeRequestStatus);

            MergeRequestStatusVisuals.UpdateBadgeStatus(
                mMergeRequestStatusBadge, reviewInfo.MergeRequestStatus);
            mMergeRequestStatusBadge.IsVisible = reviewInfo.IsMergeRequest;

            CodeReviewStatusVisuals.UpdateBadgeStatus(
                mReviewStatusBadge, (CodeReviewStatus)(byte)reviewInfo.StatusId);
        }

        void BuildComponents(
            out Image statusIcon,
            out RepObjectLinkLabel titleLinkLabel,
            out SelectableTextBlock branchesTextBlock,
            out SelectableTextBlock ownerTextBlock,
            out SelectableTextBlock dateTextBlock,
            out BadgePanel mergeRequestStatusBadge,
            out BadgePanel reviewStatusBadge,
            out CommentCountPanel commentsCount,
            out CommentCountPanel unresolvedIssuesCount)
        {
            // Builds the whole layout: an icon column and a vertical details stack holding title,
            // branches, owner and date, and badges, in that order.
            Margin = new Thickness(10);

            statusIcon = new Image
            {
                Height = 24,
                Width = 24,
            };

            // The 24×24 icon sits in a 32×32 top-aligned container, so it stays level with the
            // title when the details wrap onto several lines.
            Panel statusIconContainer = new Panel
            {
                Height = 32,
                Width = 32,
                VerticalAlignment = VerticalAlignment.Top,
                Children = { statusIcon },
            };

            StackPanel detailsStackPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Margin = ControlBuilder.Margin.DefaultLeft * 2,
            };

            titleLinkLabel = BuildTitleLinkLabel();
            detailsStackPanel.Children.Add(titleLinkLabel);

            // Owner and date get a right margin of 4 because they share one row; the branches line
            // stands alone and needs none.
            branchesTextBlock = BuildDetailsTextBlock(new Thickness(0, 3, 0, 0));
            ownerTextBlock = BuildDetailsTextBlock(new Thickness(0, 3, 4, 0));
            dateTextBlock = BuildDetailsTextBlock(new Thickness(0, 3, 4, 0));

            detailsStackPanel.Children.Add(branchesTextBlock);
            detailsStackPanel.Children.Add(BuildOwnerAndDateRow(
                ownerTextBlock, dateTextBlock));

            detailsStackPanel.Children.Add(BuildBadgesPanel(
                out mergeRequestStatusBadge,
                out reviewStatusBadge,
                out commentsCount,
                out unresolvedIssuesCount));

            // Only the icon container and the details stack are placed; the other dock slots are
            // passed as null.
            this.AddChildren(
                null, statusIconContainer, detailsStackPanel, null, null,
                DockPanelChildrenOrder.LeftStatusRightTop);
        }

        /// <summary>
        /// The label receives the click handler and the link callback of this instance. Its text
        /// block is styled like the properties header title and wraps to at most 3 lines.
        /// </summary>
        RepObjectLinkLabel BuildTitleLinkLabel()
        {
            RepObjectLinkLabel result = new RepObjectLinkLabel(
                TitleLink_Click, GetMergeRequestPlasticLink, null, true)
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };

            PropertiesHeaderTitlePanel.SetTitleTextBlockStyle(
                result.TextBlock, new Thickness(0));

            result.TextBlock.TextWrapping = TextWrapping.Wrap;
            result.TextBlock.MaxLines = 3;

            return result;
        }

        static WrapPanel BuildBadgesPanel(
            out BadgePanel mergeRequestStatusBadge,
            out BadgePanel reviewStatusBadge,
            out CommentCountPanel commentsCount,
            out CommentCountPanel unresolvedIssuesCount)
        {
            // Every child carries a bottom margin of BADGES_LINE_SPACING, which spaces wrapped
            // rows apart. The matching negative bottom margin here cancels the spacing after the
            // last row. With the value 4, two rows are 4 apart and the panel ends flush with the
            // final row.
            WrapPanel result = new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 10, 0, -(BADGES_LINE_SPACING))
            };

            mergeRequestStatusBadge = BuildBadge();
            reviewStatusBadge = BuildBadge();
            commentsCount = new CommentCountPanel(
                PlasticImages.Name.Bubble,
                PlasticLocalization.Name.HeaderCommentsCountTooltip)
            {
                Margin = new Thickness(0, 0, 5, BADGES_LINE_SPACING),
            };
            // Shows one sum of unanswered questions and unresolved changes, as computed in
            // SetReviewInfo.
            unresolvedIssuesCount = new CommentCountPanel(
                PlasticImages.Name.Warn,
                PlasticLocalization.Name.HeaderUnresolvedIssuesCountTooltip)
            {
                Margin = new Thickness(0, 0, 5, BADGES_LINE_SPACING),
            };

            result.Children.Add(mergeRequestStatusBadge);
            result.Children.Add(reviewStatusBadge);
            result.Children.Add(commentsCount);
            result.Children.Add(unresolvedIssuesCount);

            return result;
        }

        /// <summary>
        /// Both status badges share this padding and margin so that they line up with the counter
        /// panels in the wrap panel.
        /// </summary>
        static BadgePanel BuildBadge()
        {
            BadgePanel result = new BadgePanel();
            result.Padding = new Thickness(5, 3);
            result.VerticalAlignment = VerticalAlignment.Center;
            result.Margin = new Thickness(0, 0, 5, BADGES_LINE_SPACING);
            return result;
        }

        static WrapPanel BuildOwnerAndDateRow(
            SelectableTextBlock ownerTextBlock, SelectableTextBlock dateTextBlock)
        {
            // Owner and date are placed in a wrap panel of type WrapPanelWithSeparators so they
            // can flow onto separate lines when space is narrow.
            WrapPanelWithSeparators result = new WrapPanelWithSeparators
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            result.Children.Add(ownerTextBlock);
            result.Children.Add(dateTextBlock);

            return result;
        }

        static SelectableTextBlock BuildDetailsTextBlock(Thickness margin)
        {
            SelectableTextBlock result = ControlBuilder.TextBlocks.CreateSelectableTextBlock();

            PropertiesHeaderPanel.SetDetailsTextBlockStyle(result, margin);

            return result;
        }

        /// <summary>
        /// Set by SetReviewInfo and SetResolvedInfo. They stay null until then, which is why the
        /// click and link handlers check them.
        /// </summary>
        Codice.CM.Common.RepositorySpec mRepSpec;
        Codice.CM.Common.ReviewInfo mReviewInfo;
        Codice.CM.Common.RepObjectInfo mReviewedObject;

        readonly Image mStatusIcon;
        readonly RepObjectLinkLabel mTitleLinkLabel;
        readonly SelectableTextBlock mBranchesTextBlock;
        readonly SelectableTextBlock mOwnerTextBlock;
        readonly SelectableTextBlock mDateTextBlock;
        readonly BadgePanel mMergeRequestStatusBadge;
        readonly BadgePanel mReviewStatusBadge;
        readonly CommentCountPanel mCommentsCount;
        readonly CommentCountPanel mUnresolvedIssuesCount;
        readonly Codice.CM.Common.WorkspaceInfo mWkInfo;
        readonly PlasticGui.WorkspaceWindow.MergeRequest.ILaunchCodeReviewWindow mMergeRequestWindowLauncher;

        /// <summary>
        /// Vertical gap between wrapped badge rows, applied as each badge's bottom margin and
        /// cancelled once by the panel's negative margin.
        /// </summary>
        const int BADGES_LINE_SPACING = 4;
    }

    /// <summary>
    /// Lists the reviewers of the shown review and shows a "no reviewers" message only when a
    /// loaded list is empty.
    /// </summary>
    internal class MergeRequestDetailsReviewersPanel : StackPanel
    {
        internal ReviewersListPanel ReviewersListPanel { get { return mReviewersListPanel; } }
        internal Panel EmptyStatePanel { get { return mEmptyStatePanel; } }

        internal MergeRequestDetailsReviewersPanel()
        {
            BuildComponents(
                out mReviewersListPanel,
                out mEmptyStatePanel);
        }

        /// <summary>
        /// The empty-state text appears only for a list with zero entries. The list panel is given
        /// an empty-or-filled list either way, so the two never show stale content together.
        /// </summary>
        internal void SetReviewers(List<Reviewer> reviewers)
        {
            mReviewersListPanel.SetReviewers(reviewers, null);
            mEmptyStatePanel.IsVisible = reviewers.Count == 0;
        }

        /// <summary>
        /// Unlike SetReviewers with an empty list, this hides the empty-state message, so a panel
        /// with no review loaded shows nothing instead of claiming there are no reviewers.
        /// </summary>
        internal void Clear()
        {
            mReviewersListPanel.SetReviewers(new List<Reviewer>(), null);
            mEmptyStatePanel.IsVisible = false;
        }

        internal void Dispose()
        {
            mReviewersListPanel.Dispose();
        }

        void BuildComponents(
            out ReviewersListPanel reviewersListPanel,
            out Panel emptyStatePanel)
        {
            // The same minimum height is set on the panel and on the empty-state panel, so the
            // area keeps its height when it switches between the list and the message.
            MinHeight = MIN_HEIGHT;

            reviewersListPanel = new ReviewersListPanel
            {
                Margin = new Thickness(0),
            };

            // The message uses the faded text brush and wraps within the panel's width.
            TextBlock emptyTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoReviewersAssigned));
            emptyTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.FadedText);
            emptyTextBlock.TextWrapping = TextWrapping.Wrap;
            emptyTextBlock.VerticalAlignment = VerticalAlignment.Center;

            // The message starts hidden; only SetReviewers turns it on.
            emptyStatePanel = new Panel
            {
                MinHeight = MIN_HEIGHT,
                Margin = new Thickness(2, 0, 0, 0),
                IsVisible = false,
                Children = { emptyTextBlock },
            };

            Children.Add(reviewersListPanel);
            Children.Add(emptyStatePanel);
        }

        readonly ReviewersListPanel mReviewersListPanel;
        readonly Panel mEmptyStatePanel;

        /// <summary>
        /// Minimum height shared by this panel and its empty-state panel.
        /// </summary>
        const int MIN_HEIGHT = 34;
    }
}
