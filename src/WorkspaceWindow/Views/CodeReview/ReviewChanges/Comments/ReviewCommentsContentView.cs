/*
 * Hosts a side panel for code review comments: a header holding a collapse button and a label,
 * plus a single content control docked below it. The content is either the comments list or one of
 * several empty-state views, which are created on first use and reused. Every empty-state method
 * first clears the header and the comment rows, then swaps the content through ShowContentPanel,
 * which always keeps the content at child index 1. The collapse button shrinks the parent grid's
 * panel column down to the button and hides the splitter, and expanding restores the widths saved
 * just before collapsing. Dispose releases the comments view and unhooks the click handler.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlAnimation;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Exceptions;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments.ChangeCommentTypePanelLogic;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments.CommentViewOperations;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Comments
{
    public class ReviewCommentsContentView : DockPanel
    {
        /// <summary>
        /// Gives callers the comments list so they can refresh rows or check for unsaved edits; it
        /// stays the same instance for the panel's lifetime.
        /// </summary>
        internal ReviewCommentsView ReviewCommentsView { get { return mReviewCommentsPanel; } }

        /// <summary>
        /// The column definitions and splitter belong to the parent grid; this view only changes
        /// their widths and visibility.
        /// </summary>
        internal ReviewCommentsContentView(
            Window parentWindow,
            ColumnDefinition panelColumn,
            ColumnDefinition splitterColumn,
            GridSplitter splitter,
            IReviewCommentOperations operations,
            IChangeCodeReviewIconType changeIconType,
            IDataProvider usersProvider)
        {
            mPanelColumn = panelColumn;
            mSplitterColumn = splitterColumn;
            mSplitter = splitter;
            BuildComponents(
                parentWindow, operations, changeIconType, usersProvider);
        }

        internal void ShowReviewComments(
            string server,
            int line,
            long commentId,
            List<CodeReviewCommentIndented> comments,
            SEID currentSEID)
        {
            mHeaderLabel.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.CommentsOfLinePanelHeader, line + 1);

            mReviewCommentsPanel.SetData(
                commentId, comments, currentSEID, server);

            ShowContentPanel(mReviewCommentsPanel);
        }

        internal void ShowNoReviewComments()
        {
            // Removes and disposes the current comment rows and blanks the header, so stale
            // comments do not remain behind the empty state.
            CleanCommentData();
            if (mNoReviewCommentsPanel == null)
            {
                mNoReviewCommentsPanel = EmptyStateView.Big(PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoReviewCommentsMsg), PlasticImages.Name.CommentsEmptyStateView);
            }

            ShowContentPanel(mNoReviewCommentsPanel);
        }

        internal void ShowNoReviewCommentsForSelectedFile()
        {
            CleanCommentData();
            if (mNoReviewCommentsForSelectedFilePanel == null)
            {
                mNoReviewCommentsForSelectedFilePanel = EmptyStateView.Big(PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoReviewCommentsForSelectedFileMsg), PlasticImages.Name.CommentsForSelectedFileEmptyStateView);
            }

            ShowContentPanel(mNoReviewCommentsForSelectedFilePanel);
        }

        internal void ShowNoReviewCommentsToShow()
        {
            CleanCommentData();
            if (mNoReviewCommentsToShowPanel == null)
            {
                mNoReviewCommentsToShowPanel = EmptyStateView.Big(PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoReviewCommentsToShowMsg), PlasticImages.Name.CommentsToShowEmptyStateView);
            }

            ShowContentPanel(mNoReviewCommentsToShowPanel);
        }

        internal void ShowNoReviewCommentsSupported(string reason)
        {
            CleanCommentData();
            // Unlike the other empty states, this one is rebuilt with a new message on each call,
            // because the reason can change.
            UpdateNoReviewCommentsSupportedReason(reason);

            ShowContentPanel(mNoReviewCommentsSupportedPanel);
        }

        internal void Dispose()
        {
            mReviewCommentsPanel.Dispose();
            // Uses the same translator instance that registered the handler in BuildHeaderPanel.
            EventExceptionsCatcher.UnsetClickEvent(
                mCollapseButton, new EventHandler<RoutedEventArgs>(CollapseButton_Click), mEventsTranslator);
        }

        void UpdateNoReviewCommentsSupportedReason(string reason)
        {
            if (mNoReviewCommentsSupportedPanel == null)
            {
                // On the first call the panel is created with the reason already set, so no
                // SetText is needed.
                mNoReviewCommentsSupportedPanel = EmptyStateView.Big(
                    reason, PlasticImages.Name.CommentsForSelectedFileEmptyStateView);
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
            SetCollapseButtonMode(PlasticImages.Name.LeftArrow,
                PlasticLocalization.GetString(PlasticLocalization.Name.CollapseBrowserButton));
            mIsCollapsed = false;
        }

        void CollapsePanel()
        {
            // The widths must be captured before AdjustPanelAsCollapsed shrinks the column, or
            // expanding would restore the collapsed size.
            SaveColumnsWidth();
            AdjustPanelAsCollapsed();
            SetCollapseButtonMode(PlasticImages.Name.RightArrow,
                PlasticLocalization.GetString(PlasticLocalization.Name.ExpandBrowserButton));
            mIsCollapsed = true;
        }

        void SaveColumnsWidth()
        {
            // Widths are recorded only while the panel is shown and expanded, so a second collapse
            // cannot overwrite the saved expanded widths with collapsed ones.
            if (!IsVisible)
                return;

            if (mIsCollapsed)
                return;

            mSplitterColumnWidth = mSplitter.Bounds.Width;
            mPanelColumnWidth = Bounds.Width;
        }

        void AdjustPanelAsCollapsed()
        {
            mSplitter.IsVisible = false;
            mSplitterColumn.Width = new GridLength(0, GridUnitType.Pixel);
            // Child 0 is the header and child 1 is the content. The collapse button stays hidden
            // until ShowContentPanel inserts content, so child 1 exists whenever this runs.
            Children[1].IsVisible = false;
            // Shrinks the panel column from its current width to the collapse button's left margin
            // plus its width, so only the button stays visible.
            ForGrid.ResizeColumn(
                mPanelColumn,
                Bounds.Width,
                mCollapseButton.Margin.Left + mCollapseButton.Bounds.Width,
                mPanelColumn.MinWidth,
                this, null, null);
        }

        void AdjustPanelAsExpanded()
        {
            // Restores the splitter width saved at the last collapse.
            mSplitterColumn.Width = new GridLength(mSplitterColumnWidth, GridUnitType.Pixel);
            mSplitter.IsVisible = true;
            Children[1].IsVisible = true;
            ForGrid.ResizeColumn(
                mPanelColumn,
                Bounds.Width,
                mPanelColumnWidth,
                mPanelColumn.MinWidth,
                this, null, null);
        }

        void SetCollapseButtonMode(PlasticImages.Name imageName, string toolTip)
        {
            mCollapseButton.Content = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(imageName));

            ToolTip.SetTip(mCollapseButton, toolTip);
        }

        void ShowContentPanel(Control control)
        {
            mCollapseButton.IsVisible = true;
            // When the requested control is already shown, nothing is swapped. The button is still
            // made visible, because it starts hidden.
            if (Children.Contains(control))
                return;

            // Whatever sits at index 1 is the previous content; it is detached but not disposed,
            // so the lazily built panels can be shown again later.
            if (Children.Count > 1)
                Children.RemoveAt(1);

            // A control swapped in while the panel is collapsed stays hidden until the user
            // expands it.
            control.IsVisible = !mIsCollapsed;
            Children.Insert(1, control);
            LastChildFill = true;
        }

        void BuildComponents(
            Window parentWindow,
            IReviewCommentOperations operations,
            IChangeCodeReviewIconType changeIconType,
            IDataProvider usersProvider)
        {
            // The splitter column sizes to its content. The panel column gets a 0.36 star share,
            // which is weighed against the other star columns of the parent grid.
            mSplitterColumn.Width = GridLength.Auto;
            mPanelColumn.Width = new GridLength(REVIEW_COMMENTS_WIDTH_PERCENT, GridUnitType.Star);

            var header = BuildHeaderPanel();

            // The comments view is built here but only added to the children when
            // ShowReviewComments shows it.
            mReviewCommentsPanel = new ReviewCommentsView(
                parentWindow, operations, changeIconType, usersProvider);

            DockPanel.SetDock(header, Dock.Top);
            Children.Add(header);
        }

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
            var result = new DockPanel();
            result.Margin = new Thickness(5);

            mCollapseButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.LeftArrow),
                PlasticLocalization.GetString(PlasticLocalization.Name.CollapseBrowserButton));

            mCollapseButton.Padding = new Thickness(0);
            mCollapseButton.MinHeight = 0;
            mCollapseButton.Width = COLLAPSE_BUTTON_SIZE;
            mCollapseButton.Height = COLLAPSE_BUTTON_SIZE;
            // Stays hidden until the first content is shown, so collapsing can never run while
            // child index 1 is missing.
            mCollapseButton.IsVisible = false;

            EventExceptionsCatcher.SetClickEvent(
                mCollapseButton, new EventHandler<RoutedEventArgs>(CollapseButton_Click), mEventsTranslator);

            mHeaderLabel = ControlBuilder.TextBlocks.CreateTextBlock();
            mHeaderLabel.VerticalAlignment = VerticalAlignment.Center;
            mHeaderLabel.Margin = new Thickness(5, 0, 0, 0);

            DockPanel.SetDock(mCollapseButton, Dock.Left);
            DockPanel.SetDock(mHeaderLabel, Dock.Left);

            result.Children.Add(mCollapseButton);
            result.Children.Add(mHeaderLabel);

            return result;
        }

        /// <summary>
        /// Toggled by ExpandPanel and CollapsePanel. It also decides whether newly swapped content
        /// starts hidden.
        /// </summary>
        bool mIsCollapsed;
        /// <summary>
        /// Both widths are captured by SaveColumnsWidth at collapse time and read back by
        /// AdjustPanelAsExpanded.
        /// </summary>
        double mPanelColumnWidth;
        double mSplitterColumnWidth;

        Button mCollapseButton;
        TextBlock mHeaderLabel;

        /// <summary>
        /// These empty-state panels are built lazily, one per message kind, and are kept for reuse.
        /// </summary>
        Panel mNoReviewCommentsPanel;
        Panel mNoReviewCommentsForSelectedFilePanel;
        Panel mNoReviewCommentsToShowPanel;
        EmptyStateView mNoReviewCommentsSupportedPanel;

        ReviewCommentsView mReviewCommentsPanel;

        readonly GridSplitter mSplitter;
        readonly ColumnDefinition mSplitterColumn;
        readonly ColumnDefinition mPanelColumn;

        const double REVIEW_COMMENTS_WIDTH_PERCENT = 0.36;
        const double COLLAPSE_BUTTON_SIZE = 18;

        /// <summary>
        /// The same instance must be passed to SetClickEvent and UnsetClickEvent so the handler can
        /// be removed.
        /// </summary>
        ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
