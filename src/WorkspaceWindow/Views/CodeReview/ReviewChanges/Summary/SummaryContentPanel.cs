/*
 * Hosts a collapsible comment summary at the bottom of a grid whose panel row, splitter row and
 * splitter belong to the caller. The panel resizes those rows itself when it collapses or expands.
 * A header with a toggle button sits above an inner split view holding the change list, the
 * question list and, only while there are comments, a comment list. ShowCommentSummary refreshes
 * the lists each time it is called, and on its first call it also expands the panel if the data is
 * not empty. OnBeforeBranchDiffsCalculated and OnAfterBranchDiffsCalculated disable and re-enable
 * the lists while branch diffs are being computed, and SetCommentSummaryData reads the same state.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Summary;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Summary
{
    public class SummaryContentPanel : DockPanel
    {
        internal ChangeListView ChangeListView { get { return mChangeListView; } }

        public SummaryContentPanel(
            RowDefinition panelRow,
            RowDefinition splitterRow,
            GridSplitter splitter,
            RepositorySpec repSpec,
            IBeforeShowDiffs beforeShowDiffs,
            INavigate navigate)
        {
            mPanelRow = panelRow;
            mSplitterRow = splitterRow;
            mSplitter = splitter;
            mRepSpec = repSpec;
            mBeforeShowDiffs = beforeShowDiffs;
            mNavigate = navigate;

            BuildComponents(repSpec, beforeShowDiffs, navigate);
        }

        /// <summary>
        /// The data is applied on every call, but only the first call may expand the panel. Later
        /// calls leave the collapsed or expanded state as the user set it.
        /// </summary>
        internal void ShowCommentSummary(CommentSummaryData data, bool isBranchReview)
        {
            SetCommentSummaryData(data, isBranchReview);

            if (mIsInitialized)
                return;

            mIsInitialized = true;

            if (data.IsEmpty())
                return;

            ExpandPanel();
        }

        /// <summary>
        /// The comment list exists only after comments have first been shown, so it is checked for
        /// null.
        /// </summary>
        internal void OnBeforeBranchDiffsCalculated()
        {
            mAreBranchDiffsAlreadyCalculated = false;

            mChangeListView.Disable();
            mQuestionListView.Disable();

            if (mCommentListView != null)
                mCommentListView.Disable();
        }

        internal void OnAfterBranchDiffsCalculated()
        {
            mAreBranchDiffsAlreadyCalculated = true;

            mChangeListView.Enable();
            mQuestionListView.Enable();

            if (mCommentListView != null)
                mCommentListView.Enable();
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mCollapseButton, CollapseButton_Click, mEventsTranslator);

            mChangeListView.Dispose();
            mQuestionListView.Dispose();

            if (mCommentListView != null)
                mCommentListView.Dispose();
        }

        void CollapseButton_Click(object sender, EventArgs e)
        {
            if (!mIsCollapsed)
            {
                CollapsePanel();
                return;
            }

            ExpandPanel();
        }

        /// <summary>
        /// With no saved height, the first expansion gives the row 0.4 star. Later expansions
        /// animate the row back to the height saved when it was last collapsed.
        /// </summary>
        void ExpandPanel()
        {
            AdjustPanelAsExpanded();

            SetCollapseButtonMode(PlasticImages.Name.ComboboxDropdown,
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowCommentSummary));

            mIsCollapsed = false;
        }

        void CollapsePanel()
        {
            SaveRowsHeight();

            AdjustPanelAsCollapsed();

            SetCollapseButtonMode(
                PlasticImages.Name.ComboboxDropup,
                PlasticLocalization.GetString(PlasticLocalization.Name.CollapseCommentSummary));

            mIsCollapsed = true;
        }

        /// <summary>
        /// A height is saved only when the panel is visible and expanded; otherwise the height from
        /// the last save is kept. This keeps a collapsed row's 26 units from being stored as the
        /// size to restore.
        /// </summary>
        void SaveRowsHeight()
        {
            if (!IsVisible)
                return;

            if (mIsCollapsed)
                return;

            mPanelRowHeight = mPanelRow.ActualHeight;
        }

        /// <summary>
        /// Hides the splitter and sizes its row to zero so the collapsed strip cannot be dragged,
        /// then animates the panel row from the panel's current height down to 26 units.
        /// </summary>
        void AdjustPanelAsCollapsed()
        {
            mSplitter.IsVisible = false;
            mSplitterRow.Height = new GridLength(0);

            mSeparator.IsVisible = false;

            ControlAnimation.ForGrid.ResizeRow(
                mPanelRow, Bounds.Height, COLLAPSE_PANEL_HEIGHT, mPanelRow.MinHeight, this);
        }

        void AdjustPanelAsExpanded()
        {
            mSplitterRow.Height = GridLength.Auto;
            mSplitter.IsVisible = true;

            mSeparator.IsVisible = true;

            if (mPanelRowHeight == -1)
            {
                mPanelRow.Height = new GridLength(COMMENT_SUMMARY_HEIGHT_PERCENT, GridUnitType.Star);
                return;
            }

            ControlAnimation.ForGrid.ResizeRow(mPanelRow, Bounds.Height, mPanelRowHeight, mPanelRow.MinHeight, this);
        }

        void SetCollapseButtonMode(PlasticImages.Name imageName, string toolTip)
        {
            mCollapseButton.Content = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(imageName));
            ToolTip.SetTip(mCollapseButton, toolTip);
        }

        /// <summary>
        /// The comment list area is shown or hidden before SetData so that the list has been
        /// created when comments exist.
        /// </summary>
        void SetCommentSummaryData(CommentSummaryData data, bool isBranchReview)
        {
            mHeaderLabel.Text = BuildHeaderTitle.For(data);

            mChangeListView.SetData(data.Changes);
            mQuestionListView.SetData(data.Questions);

            SetVisibilityCommentListArea(data.Comments.Count > 0);
            if (mCommentListView != null)
                mCommentListView.SetData(data.Comments);

            DisableCommentsNavigationIfNeeded(data, isBranchReview);
        }

        /// <summary>
        /// Only applies to branch reviews whose diffs are not yet calculated. Each list is disabled
        /// only if it holds entire-branch entries, since those cannot be navigated until the diffs
        /// exist. OnAfterBranchDiffsCalculated re-enables them.
        /// </summary>
        void DisableCommentsNavigationIfNeeded(CommentSummaryData data, bool isBranchReview)
        {
            if (!isBranchReview)
                return;

            if (mAreBranchDiffsAlreadyCalculated)
                return;

            if (data.GetEntireBranchChangesCount() > 0)
                mChangeListView.Disable();

            if (data.GetEntireBranchQuestionsCount() > 0)
                mQuestionListView.Disable();

            if (mCommentListView != null &&
                data.GetEntireBranchCommentsCount() > 0)
                mCommentListView.Disable();
        }

        void SetVisibilityCommentListArea(bool makeVisible)
        {
            if (!makeVisible)
            {
                HideCommentListArea();
                return;
            }

            ShowCommentListArea();
        }

        /// <summary>
        /// The comment list is built the first time comments appear and reused afterwards.
        /// AddSubview ignores a list that is already present, so repeated calls do not add it
        /// twice.
        /// </summary>
        void ShowCommentListArea()
        {
            if (mCommentListView == null)
                BuildCommentListView();

            mSplitView.AddSubview(mCommentListView);
        }

        /// <summary>
        /// Removing the list from the split view keeps the instance, so a later ShowCommentListArea
        /// reuses it.
        /// </summary>
        void HideCommentListArea()
        {
            if (mCommentListView == null)
                return;

            mSplitView.RemoveSubview(mCommentListView);
        }

        /// <summary>
        /// The panel starts collapsed, matching the initial value of mIsCollapsed: splitter hidden,
        /// splitter row at zero height and panel row at the 26-unit strip height.
        /// </summary>
        void BuildComponents(
            RepositorySpec repSpec,
            IBeforeShowDiffs beforeShowDiffs,
            INavigate navigate)
        {
            mSplitter.IsVisible = false;
            mSplitterRow.Height = new GridLength(0);

            mPanelRow.Height = new GridLength(COLLAPSE_PANEL_HEIGHT);

            Panel headerPanel = BuildHeaderPanel();

            mSplitView = new SummarySplitView();
            mChangeListView = new ChangeListView(repSpec, beforeShowDiffs, navigate);
            mQuestionListView = new QuestionListView(repSpec, beforeShowDiffs, navigate);

            mSplitView.AddSubview(mChangeListView);
            mSplitView.AddSubview(mQuestionListView);

            DockPanel.SetDock(headerPanel, Dock.Top);

            Children.Add(headerPanel);
            Children.Add(mSplitView);
        }

        Panel BuildHeaderPanel()
        {
            DockPanel result = new DockPanel();

            mSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();
            mSeparator.IsVisible = false;
            DockPanel.SetDock(mSeparator, Dock.Bottom);

            result.Children.Add(mSeparator);

            result.Children.Add(CreateContentPanel());

            return result;
        }

        Panel CreateContentPanel()
        {
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(5);
            panel.Orientation = Orientation.Horizontal;

            mCollapseButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ComboboxDropup),
                PlasticLocalization.GetString(PlasticLocalization.Name.CollapseCommentSummary));
            mCollapseButton.Padding = new Thickness(0);
            mCollapseButton.MinHeight = 0;
            mCollapseButton.Width = COLLAPSE_BUTTON_SIZE;
            mCollapseButton.Height = COLLAPSE_BUTTON_SIZE;

            EventExceptionsCatcher.SetClickEvent(mCollapseButton, CollapseButton_Click, mEventsTranslator);

            mHeaderLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentSummaryHeader));
            mHeaderLabel.VerticalAlignment = VerticalAlignment.Center;
            mHeaderLabel.Margin = new Thickness(5, 0, 0, 0);

            panel.Children.Add(mCollapseButton);
            panel.Children.Add(mHeaderLabel);

            return panel;
        }

        void BuildCommentListView()
        {
            mCommentListView = new CommentListView(mRepSpec, mBeforeShowDiffs, mNavigate);
        }

        bool mIsInitialized;
        bool mIsCollapsed = true;
        bool mAreBranchDiffsAlreadyCalculated;

        /// <summary>
        /// -1 means no expanded height has been saved yet; AdjustPanelAsExpanded then uses the star
        /// height.
        /// </summary>
        double mPanelRowHeight = -1;

        Panel mSeparator;

        Button mCollapseButton;
        TextBlock mHeaderLabel;
        SummarySplitView mSplitView;

        ChangeListView mChangeListView;
        QuestionListView mQuestionListView;
        CommentListView mCommentListView;

        readonly GridSplitter mSplitter;
        readonly RowDefinition mSplitterRow;
        readonly RowDefinition mPanelRow;
        readonly RepositorySpec mRepSpec;
        readonly IBeforeShowDiffs mBeforeShowDiffs;
        readonly INavigate mNavigate;

        const double COMMENT_SUMMARY_HEIGHT_PERCENT = 0.4;
        const double COLLAPSE_BUTTON_SIZE = 18;
        const double COLLAPSE_PANEL_HEIGHT = 26;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        /// <summary>
        /// A single-row grid that lays its children out in columns, alternating panel, splitter,
        /// panel, and so on. Child position and column index stay equal because each child is added
        /// together with its own column. For example, with the change and question lists present
        /// the children are [change col 0, splitter col 1, question col 2]; adding the comment list
        /// appends a splitter at col 3 and the list at col 4.
        /// </summary>
        class SummarySplitView : Grid
        {
            internal SummarySplitView()
            {
                ClipToBounds = true;
            }

            /// <summary>
            /// Adding a panel that is already a child does nothing. A splitter column is inserted
            /// before every panel except the first.
            /// </summary>
            internal void AddSubview(Panel panel)
            {
                if (Children.IndexOf(panel) != -1)
                    return;

                if (Children.Count > 0)
                    AddSplitter();

                AddPanel(panel);
            }

            /// <summary>
            /// Removes the panel together with one adjacent splitter so the alternation is kept. A
            /// lone panel is removed alone. The last panel takes the splitter before it: comment
            /// list at index 4 of 5 removes indices 3 and 4. Any other panel takes the splitter
            /// after it.
            /// </summary>
            internal void RemoveSubview(Panel panel)
            {
                int index = Children.IndexOf(panel);
                if (index == -1)
                    return;

                if (Children.Count == 1)
                {
                    Children.RemoveAt(0);
                    ColumnDefinitions.RemoveAt(0);
                    return;
                }

                if (index == Children.Count - 1)
                {
                    Children.RemoveRange(index - 1, 2);
                    ColumnDefinitions.RemoveRange(index - 1, 2);
                    return;
                }

                Children.RemoveRange(index, 2);
                ColumnDefinitions.RemoveRange(index, 2);
            }

            /// <summary>
            /// The splitter's column gets Auto sizing, while panel columns share the remaining
            /// width by star.
            /// </summary>
            void AddSplitter()
            {
                ColumnDefinitions.Add(new ColumnDefinition(10, GridUnitType.Auto));

                GridSplitter splitter = ControlBuilder.Splitters.CreateVerticalSplitter();

                Grid.SetColumn(splitter, Children.Count);
                Children.Add(splitter);
            }

            void AddPanel(Panel panel)
            {
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

                Grid.SetColumn(panel, Children.Count);
                panel.ClipToBounds = true;

                Children.Add(panel);
            }
        }
    }
}
