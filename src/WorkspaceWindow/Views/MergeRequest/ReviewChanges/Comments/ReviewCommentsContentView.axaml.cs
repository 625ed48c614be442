/*
 * Hosts the review comments side panel of a grid: a header row with a collapse button and a title,
 * above one swappable content slot. That slot shows either the comment thread or one of several
 * empty-state messages. Callers choose what to show through the Show methods; every method except
 * ShowReviewComments clears the thread data first. All of them go through ShowContentPanel, which
 * keeps the content at child index 1 beneath the header at index 0. The collapse button hides the
 * splitter and animates the owning grid column down to the button's size, saving the widths so
 * that expanding can restore them.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments.ChangeCommentTypePanelLogic;


namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Comments
{
    public class ReviewCommentsContentView : DockPanel
    {
        /// <summary>
        /// The thread view is created once, in BuildComponents, and never replaced, so this
        /// reference stays the same for the view's lifetime.
        /// </summary>
        internal ReviewCommentsView ReviewCommentsView { get { return mReviewCommentsPanel; } }

        internal ReviewCommentsContentView(
            Window parentWindow,
            ColumnDefinition panelColumn,
            ColumnDefinition splitterColumn,
            GridSplitter splitter,
            IReviewCommentOperations operations,
            IChangeCodeReviewIconType changeIconType,
            IDataProvider usersProvider)
        {
            // The columns and splitter must be stored before BuildComponents runs, because it sets
            // their widths.
            mPanelColumn = panelColumn;
            mSplitterColumn = splitterColumn;
            mSplitter = splitter;

            BuildComponents(parentWindow, operations, changeIconType, usersProvider);
        }

        internal void ShowReviewComments(
            string server,
            int line,
            long commentId,
            System.Collections.Generic.List<CodeReviewCommentIndented> comments,
            Codice.CM.Common.SEID currentSEID)
        {
            mHeaderLabel.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.CodeReviewComments, line + 1);

            // Data is set before the panel is shown, so the thread is already filled and scrolled
            // when it becomes the visible content.
            mReviewCommentsPanel.SetData(commentId, comments, currentSEID, server);

            ShowContentPanel(mReviewCommentsPanel);
        }

        internal void ShowNoReviewComments()
        {
            CleanCommentData();

            // Empty-state panels are built on first use and then reused, so switching between
            // states does not rebuild them.
            if (mNoReviewCommentsPanel == null)
            {
                mNoReviewCommentsPanel = EmptyStateView.Big(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoReviewComments),
                    PlasticImages.Name.ItemCommentEmpty);
            }

            ShowContentPanel(mNoReviewCommentsPanel);
        }

        internal void ShowNoReviewCommentsForSelectedFile()
        {
            CleanCommentData();

            if (mNoReviewCommentsForSelectedFilePanel == null)
            {
                mNoReviewCommentsForSelectedFilePanel = EmptyStateView.Big(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoReviewCommentsForSelectedFile),
                    PlasticImages.Name.ItemCommentsForSelectedFileEmpty);
            }

            ShowContentPanel(mNoReviewCommentsForSelectedFilePanel);
        }

        internal void ShowNoReviewCommentsToShow()
        {
            CleanCommentData();

            if (mNoReviewCommentsToShowPanel == null)
            {
                mNoReviewCommentsToShowPanel = EmptyStateView.Big(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoReviewCommentsToShowWithCurrentFilter),
                    PlasticImages.Name.ItemCommentsByChangeStatus);
            }

            ShowContentPanel(mNoReviewCommentsToShowPanel);
        }

        internal void ShowNoReviewCommentsSupported(string reason)
        {
            CleanCommentData();

            // This empty state carries a caller-supplied reason, so an existing panel has its text
            // replaced instead of being rebuilt.
            UpdateNoReviewCommentsSupportedReason(reason);

            ShowContentPanel(mNoReviewCommentsSupportedPanel);
        }

        internal void Dispose()
        {
            // Disposes the thread's comment views, then unsubscribes the collapse handler through
            // the same catcher that registered it in BuildHeaderPanel.
            mReviewCommentsPanel.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mCollapseButton, CollapseButton_Click);
        }

        void UpdateNoReviewCommentsSupportedReason(string reason)
        {
            if (mNoReviewCommentsSupportedPanel == null)
            {
                mNoReviewCommentsSupportedPanel = EmptyStateView.Big(
                    reason, PlasticImages.Name.ItemCommentsForSelectedFileEmpty);
                return;
            }

            mNoReviewCommentsSupportedPanel.SetText(reason);
        }

        void CleanCommentData()
        {
            mHeaderLabel.Text = string.Empty;

            mReviewCommentsPanel.CleanData();
        }

        void ExpandPanel()
        {
            AdjustPanelAsExpanded();

            SetCollapseButtonMode(
                PlasticImages.Name.ArrowRight,
                PlasticLocalization.GetString(PlasticLocalization.Name.CollapseReviewComments));

            mIsCollapsed = false;
        }

        void CollapsePanel()
        {
            // Widths must be saved before AdjustPanelAsCollapsed shrinks the column; otherwise
            // ExpandPanel would restore the collapsed width.
            SaveColumnsWidth();

            AdjustPanelAsCollapsed();

            SetCollapseButtonMode(
                PlasticImages.Name.ArrowLeft,
                PlasticLocalization.GetString(PlasticLocalization.Name.ExpandReviewComments));

            mIsCollapsed = true;
        }

        void SaveColumnsWidth()
        {
            // When already collapsed, the guard keeps the last expanded widths instead of
            // overwriting them with the button-sized width. It also skips saving while the view is
            // not visible.
            if (!IsVisible || mIsCollapsed)
                return;

            mSplitterColumnWidth = mSplitter.Bounds.Width;
            mPanelColumnWidth = this.Bounds.Width;
        }

        void AdjustPanelAsCollapsed()
        {
            mSplitter.IsVisible = false;
            mSplitterColumn.Width = new GridLength(0);

            // Children[1] is the current content panel. It exists whenever this runs, because the
            // collapse button only becomes visible in ShowContentPanel, after content has been
            // inserted.
            Children[1].IsVisible = false;

            // Animates the column from its current width down to just the room the button needs:
            // its left margin plus its rendered width, e.g. 0 + 18 = 18 with no margin.
            ControlAnimation.ForGrid.ResizeColumn(mPanelColumn,
                this.Bounds.Width,
                mCollapseButton.Margin.Left + mCollapseButton.Bounds.Width,
                mPanelColumn.MinWidth, this, null, null);
        }

        void AdjustPanelAsExpanded()
        {
            // The splitter column was set to 0 on collapse, so it needs the saved width set
            // explicitly rather than going back to Auto.
            mSplitterColumn.Width = new GridLength(mSplitterColumnWidth);
            mSplitter.IsVisible = true;

            Children[1].IsVisible = true;

            ControlAnimation.ForGrid.ResizeColumn(mPanelColumn,
                this.Bounds.Width,
                mPanelColumnWidth,
                mPanelColumn.MinWidth, this, null, null);
        }

        void SetCollapseButtonMode(PlasticImages.Name imageName, string toolTip)
        {
            mCollapseButton.Content = ControlBuilder.Images.CreateImage(PlasticImages.GetImage(imageName));
            ToolTip.SetTip(mCollapseButton, toolTip);
        }

        void ShowContentPanel(Control control)
        {
            mCollapseButton.IsVisible = true;

            // Re-showing the control that already fills the slot returns early, leaving its
            // position and visibility unchanged.
            if (Children.Contains(control))
                return;

            // Index 0 is always the header, so any child after it is the previous content, which
            // is swapped out here. The new control takes index 1 and follows the collapsed state,
            // so a collapsed panel stays collapsed while its content changes. LastChildFill makes
            // it fill the space below the header.
            if (Children.Count > 1)
                Children.RemoveAt(1);

            Children.Insert(1, control);
            control.IsVisible = !mIsCollapsed;
            LastChildFill = true;
        }

        void BuildComponents(
            Window parentWindow,
            IReviewCommentOperations operations,
            IChangeCodeReviewIconType changeIconType,
            IDataProvider usersProvider)
        {
            // The splitter column sizes to the splitter, while the panel column gets a star weight
            // of 0.36; its actual share depends on the star weights of the grid's other columns.
            mSplitterColumn.Width = GridLength.Auto;

            mPanelColumn.Width = new GridLength(REVIEW_COMMENTS_WIDTH_PERCENT, GridUnitType.Star);

            Panel headerPanel = BuildHeaderPanel();

            // The thread view is created here but not added as a child; ShowContentPanel inserts
            // it the first time ShowReviewComments runs.
            mReviewCommentsPanel = new ReviewCommentsView(
                parentWindow, operations, changeIconType, usersProvider);

            DockPanel.SetDock(headerPanel, Dock.Top);

            // The header is the first child added, which is what makes it index 0 for
            // ShowContentPanel and the collapse methods.
            Children.Add(headerPanel);
        }

        /// <summary>
        /// mIsCollapsed is the only record of the panel's state, so it decides which way the click
        /// toggles.
        /// </summary>
        void CollapseButton_Click(object sender, RoutedEventArgs e)
        {
            if (mIsCollapsed)
            {
                ExpandPanel();
                return;
            }

            CollapsePanel();
        }

        Panel BuildHeaderPanel()
        {
            DockPanel panel = new DockPanel();
            panel.Margin = new Thickness(5);

            mCollapseButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ArrowRight),
                PlasticLocalization.GetString(PlasticLocalization.Name.CollapseReviewComments),
                COLLAPSE_BUTTON_SIZE);
            mCollapseButton.Padding = new Thickness(0);
            mCollapseButton.MinHeight = 0;
            mCollapseButton.Width = COLLAPSE_BUTTON_SIZE;
            mCollapseButton.Height = COLLAPSE_BUTTON_SIZE;
            // The button stays hidden until some content is shown, so it cannot collapse a panel
            // whose content slot is still empty.
            mCollapseButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(mCollapseButton, CollapseButton_Click);

            mHeaderLabel = ControlBuilder.TextBlocks.CreateTextBlock();
            mHeaderLabel.VerticalAlignment = VerticalAlignment.Center;
            mHeaderLabel.Margin = new Thickness(5, 0, 0, 0);

            DockPanel.SetDock(mCollapseButton, Dock.Left);
            DockPanel.SetDock(mHeaderLabel, Dock.Left);

            panel.Children.Add(mCollapseButton);
            panel.Children.Add(mHeaderLabel);

            return panel;
        }

        bool mIsCollapsed;
        double mPanelColumnWidth;
        double mSplitterColumnWidth;

        Button mCollapseButton;
        TextBlock mHeaderLabel;

        Panel mNoReviewCommentsPanel;
        Panel mNoReviewCommentsForSelectedFilePanel;
        Panel mNoReviewCommentsToShowPanel;
        EmptyStateView mNoReviewCommentsSupportedPanel;

        ReviewCommentsView mReviewCommentsPanel;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly GridSplitter mSplitter;
        readonly ColumnDefinition mSplitterColumn;
        readonly ColumnDefinition mPanelColumn;

        const double REVIEW_COMMENTS_WIDTH_PERCENT = 0.36;
        const double COLLAPSE_BUTTON_SIZE = 18;
    }
}
