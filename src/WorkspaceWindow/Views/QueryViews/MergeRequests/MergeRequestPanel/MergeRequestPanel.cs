/*
 * Draws one merge-request row for a tree data grid. A status icon sits on the left, and next to it
 * are a title line with an optional health icon and a details line showing the age and assignee.
 * The data arrives either through a `DataContext` change or through `RefreshWith`. `GetReviewInfo`
 * accepts either an `ExtendedRepObjectInfo` that carries its own repository spec or a bare
 * `ReviewInfo`; anything else is ignored. When the item has no spec of its own, the row falls back
 * to the injected `IGetRepositorySpec`. A review whose target is the current working branch is
 * drawn in bold, and `UpdateWorkingBranchReviewStyle` can change only that weight without
 * refilling the row.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews;
using IGetRepositorySpec = PlasticGui.IGetRepositorySpec;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using CommonStatus = PlasticGui.WorkspaceWindow.MergeRequest.MergeRequestHealth.Status;
using AvaloniaControlBuilder = AppUiFramework.ControlBuilder;
using PlasticLocalization = PlasticGui.PlasticLocalization;
using Codice.Client.Common;
using ViewQueryResult = PlasticGui.WorkspaceWindow.QueryViews.ViewQueryResult;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests.MergeRequestPanel
{
    internal class MergeRequestPanel : DockPanel
    {
        internal Image HealthIcon { get { return mHealthIcon; } }
        internal InProgressMergeRequestStatusPanel HealthChecksPanel { get { return mHealthChecksPanel; } }

        internal MergeRequestPanel(
            IGetRepositorySpec getRepositorySpec,
            Func<BranchInfo> getWorkingBranch)
        {
            mGetRepositorySpec = getRepositorySpec;
            mGetWorkingBranch = getWorkingBranch;
            // The out parameters let one builder fill every readonly control field; readonly
            // fields can only be assigned within the constructor.
            BuildComponents(
                out mStatusIcon,
                out mTitleTextBlock,
                out mHealthIcon,
                out mHealthChecksPanel,
                out mDetailsTextBlock,
                out mConflictsBadge,
                out mQueuedButton);
        }

        /// <summary>
        /// Refills the row from an explicit item, following the same path as a `DataContext`
        /// change. Items that do not resolve to a `ReviewInfo` leave the row unchanged.
        /// </summary>
        internal void RefreshWith(object item)
        {
            RepositorySpec repSpec;
            ReviewInfo reviewInfo = GetReviewInfo(item, out repSpec);

            if (reviewInfo == null)
                return;

            // get repspec from item
            SetData(reviewInfo, repSpec ?? mGetRepositorySpec.Get());
        }

        /// <summary>
        /// Changes only the title's font weight, using the branch passed in rather than
        /// `mGetWorkingBranch`. This lets a caller restyle rows after the working branch changes
        /// without rebuilding their text or icons.
        /// </summary>
        internal void UpdateWorkingBranchReviewStyle(object item, BranchInfo workingBranch)
        {
            RepositorySpec repSpec;
            ReviewInfo reviewInfo = GetReviewInfo(item, out repSpec);

            if (reviewInfo == null)
                return;

            mTitleTextBlock.FontWeight = IsWorkingBranchReview(reviewInfo, workingBranch)
                ? FontWeight.Bold : FontWeight.Normal;
        }

        /// <summary>
        /// The health-checks panel is created and owned by this row, so the row disposes it.
        /// </summary>
        internal void Dispose()
        {
            mHealthChecksPanel.Dispose();
        }

        /// <summary>
        /// The base implementation runs first. Any data context that is not a review, including
        /// null, leaves the controls as they were.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            RepositorySpec repSpec;
            ReviewInfo reviewInfo = GetReviewInfo(DataContext, out repSpec);

            if (reviewInfo == null)
                return;

            SetData(reviewInfo, repSpec ?? mGetRepositorySpec.Get());
        }

        void SetData(ReviewInfo reviewInfo, RepositorySpec repSpec)
        {
            mStatusIcon.Source = MergeRequestStatusVisuals.GetIcon(reviewInfo.MergeRequestStatus);
            // Only real merge requests get a status tooltip; for other reviews the tip is cleared
            // with null.
            ToolTip.SetTip(mStatusIcon, reviewInfo.IsMergeRequest ?
                MergeRequestStatusVisuals.GetText(reviewInfo.MergeRequestStatus) : null);

            mTitleTextBlock.Text = RepObjectInfoView.GetColumnText(
                repSpec, reviewInfo,
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleName));

            // The working branch is read fresh on every fill, so a recycled row reflects the
            // branch that is current when its data arrives.
            mTitleTextBlock.FontWeight = IsWorkingBranchReview(reviewInfo, mGetWorkingBranch.Invoke()) ?
                FontWeight.Bold : FontWeight.Normal;

            UpdateHealthIcon(reviewInfo);
            UpdateDetailsLine(reviewInfo, repSpec);
            UpdateConflictsState();

            // This runs after the text, weight and icon have all been updated, because those
            // changes can alter the size the enclosing cells need.
            mTitleTextBlock.InvalidateParentTreeDataGridTemplaceCellsMeasure();
            mStatusIcon.InvalidateParentTreeDataGridTemplaceCellsMeasure();
        }

        void UpdateHealthIcon(ReviewInfo reviewInfo)
        {
            // A `None` status hides the icon. The health-checks panel appears only as that icon's
            // tooltip, so it is refreshed only when the icon is visible.
            CommonStatus healthStatus = MergeRequestHealth.Calculate(reviewInfo);

            mHealthIcon.Source = MergeRequestStatusVisuals.GetHealthIcon(healthStatus);
            mHealthIcon.IsVisible = healthStatus != CommonStatus.None;

            if (!mHealthIcon.IsVisible)
                return;

            // Updating the health checks panel with MergeRequestInfo
            mHealthChecksPanel.SetMergeRequestInfo(reviewInfo);
        }

        void UpdateConflictsState()
        {
            mConflictsBadge.IsVisible = false;
        }

        // Updates the line with author & modified time
        void UpdateDetailsLine(ReviewInfo reviewInfo, RepositorySpec repSpec)
        {
            // The line starts as a relative time from `LocalModifiedTimeStamp`, for example "2
            // hours ago". The text " by " and the assignee column text are appended only when a
            // repository spec and an owner exist and that text is non-empty.
            mDetailsTextBlock.Text = Time.GetTimeAgoString(
                reviewInfo.LocalModifiedTimeStamp);

            if (repSpec != null && reviewInfo.Owner != null)
            {
                string text = RepObjectInfoView.GetColumnText(repSpec, reviewInfo,
                    PlasticLocalization.GetString(PlasticLocalization.Name.AssigneeColumn));

                if (!string.IsNullOrEmpty(text))
                    mDetailsTextBlock.Text += string.Format(" by {0}", text);
            }

            mQueuedButton.IsVisible = false;
        }

        /// <summary>
        /// `repSpec` is reset to null first, so a bare `ReviewInfo` yields no spec and callers fall
        /// back to the injected provider. A wrapper whose object is not a review still sets
        /// `repSpec` but returns null, so callers stop.
        /// </summary>
        static ReviewInfo GetReviewInfo(object dataContext, out RepositorySpec repSpec)
        {
            repSpec = null;

            ViewQueryResult.ExtendedRepObjectInfo extendedRepObjectInfo =
                dataContext as ViewQueryResult.ExtendedRepObjectInfo;

            if (extendedRepObjectInfo != null)
            {
                repSpec = extendedRepObjectInfo.RepSpec;
                return extendedRepObjectInfo.RepObjectInfo as ReviewInfo;
            }

            return dataContext as ReviewInfo;
        }

        void BuildComponents(
            out Image statusIcon,
            out TextBlock titleTextBlock,
            out Image healthIcon,
            out InProgressMergeRequestStatusPanel healthChecksPanel,
            out TextBlock detailsTextBlock,
            out BadgePanel conflictsBadge,
            out Button queuedButton)
        {
            // `Thickness(7, 15)` gives 7 units of horizontal and 15 units of vertical margin
            // around the 18 by 18 status icon.
            statusIcon = new Image()
            {
                Width = 18,
                Height = 18,
                Margin = new Thickness(7, 15),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            Control contentPanel = BuildContentPanel(
                out titleTextBlock,
                out healthIcon,
                out healthChecksPanel,
                out detailsTextBlock,
                out conflictsBadge,
                out queuedButton);

            this.AddChildren(
                null, statusIcon, contentPanel, null,
                AvaloniaControlBuilder.Separators.CreateHorizontalSeparator());
        }

        static Control BuildContentPanel(
            out TextBlock titleTextBlock,
            out Image healthIcon,
            out InProgressMergeRequestStatusPanel healthChecksPanel,
            out TextBlock detailsTextBlock,
            out BadgePanel conflictsBadge,
            out Button queuedButton)
        {
            StackPanel stackPanel = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 3)
            };

            stackPanel.Children.Add(BuildTitleLine(out titleTextBlock, out healthIcon, out healthChecksPanel));
            // The title line is stacked above the details line, and the stack is bottom-aligned
            // with a 3-unit bottom margin.
            stackPanel.Children.Add(BuildDetailsLine(out detailsTextBlock, out conflictsBadge, out queuedButton));

            return stackPanel;
        }

        static Panel BuildTitleLine(
            out TextBlock titleTextBlock,
            out Image healthIcon,
            out InProgressMergeRequestStatusPanel healthChecksPanel)
        {
            DockPanel titlePanel = new DockPanel();
            // Left alignment makes this panel size to its content, so the health icon sits right
            // after the title text instead of at the far edge.
            DockPanel horizPanel = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Left };

            titleTextBlock = AvaloniaControlBuilder.TextBlocks.CreateTextBlockAutoTooltip();
            // Long titles end in an ellipsis instead of wrapping, which keeps each row a single
            // line tall; the auto-tooltip text block is used for the title.
            titleTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            titleTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Small);
            titleTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
            titleTextBlock.Margin = new Thickness(0, 2, 8, 0);

            healthChecksPanel = InProgressMergeRequestStatusPanel.BuildForMergeRequestTooltip();
            healthChecksPanel.Margin = new Thickness(5, 5, 5, 10);

            healthIcon = new Image();
            healthIcon.Width = 12;
            healthIcon.Height = 12;
            healthIcon.VerticalAlignment = VerticalAlignment.Center;
            healthIcon.Margin = AvaloniaControlBuilder.Margin.DefaultRight;
            // The health icon starts hidden and becomes visible only after `UpdateHealthIcon`
            // computes a status other than `None`.
            healthIcon.IsVisible = false;

            // The checks panel is never placed in the layout; it is shown only as the health
            // icon's tooltip.
            ToolTip.SetTip(healthIcon, healthChecksPanel);

            horizPanel.AddChildren(null, null, titleTextBlock, healthIcon, null);

            titlePanel.AddChildren<DockPanel>(null, null, horizPanel, null, null);

            return titlePanel;
        }

        static Panel BuildDetailsLine(
            out TextBlock detailsTextBlock,
            out BadgePanel conflictsBadge,
            out Button queuedButton)
        {
            // A minimum height of 22 keeps the details line from collapsing when its text is
            // short.
            DockPanel detailsPanel = new DockPanel() { MinHeight = 22 };

            detailsTextBlock = AvaloniaControlBuilder.TextBlocks.CreateTextBlock();
            detailsTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Medium);
            detailsTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.NodeDetails);
            detailsTextBlock.VerticalAlignment = VerticalAlignment.Top;
            detailsTextBlock.Margin = new Thickness(0, 3, 0, 0);

            conflictsBadge = new BadgePanel();
            conflictsBadge.Margin = new Thickness(5, 1, 0, 0);
            conflictsBadge.VerticalAlignment = VerticalAlignment.Center;
            conflictsBadge.Color = ThemeBrushes.GetBrushColor(ThemeBrushes.Name.BadgeError);
            // The badge text is localized once at build time; `UpdateConflictsState` controls
            // whether the badge is visible.
            conflictsBadge.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeRequestHasConflicts);

            queuedButton = new Button();
            queuedButton.VerticalAlignment = VerticalAlignment.Center;
            queuedButton.VerticalContentAlignment = VerticalAlignment.Center;
            queuedButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Small);
            queuedButton.Margin = new Thickness(5, 1, 0, 0);
            queuedButton.Padding = new Thickness(0, 2, 0, 0);

            AvaloniaControlBuilder.Buttons.SetLinkLabelStyle(queuedButton);

            detailsPanel.AddChildren<Control>(
                null, new Control[] { detailsTextBlock, conflictsBadge, queuedButton }, null, null, null);

            return detailsPanel;
        }

        /// <summary>
        /// Returns true only when a working branch is known, the review targets a branch, and that
        /// branch's id matches. A null working branch or a non-branch target gives false.
        /// </summary>
        static bool IsWorkingBranchReview(ReviewInfo reviewInfo, BranchInfo workingBranch)
        {
            return workingBranch != null
                && reviewInfo.TargetType == ObjectType.Branch
                && reviewInfo.TargetId == workingBranch.Id;
        }

        readonly Image mStatusIcon;
        readonly TextBlock mTitleTextBlock;
        readonly Image mHealthIcon;
        readonly InProgressMergeRequestStatusPanel mHealthChecksPanel;
        readonly TextBlock mDetailsTextBlock;
        readonly BadgePanel mConflictsBadge;
        readonly Button mQueuedButton;
        readonly IGetRepositorySpec mGetRepositorySpec;
        readonly Func<BranchInfo> mGetWorkingBranch;
    }
}
