/*
 * Runs a collapsible summary strip that shows a code review's change requests, questions and, when
 * any exist, comments as side-by-side lists. The owner passes in the grid row that holds the
 * panel, the splitter row and the splitter. Collapsing hides the splitter and shrinks the row to
 * header height, and expanding restores the last saved height or a 0.40 star share.
 * ShowCommentSummary refreshes the lists on every call, but only the first call may expand the
 * panel. The comment list is created the first time comments appear and is added to or removed
 * from the split view as the count changes. The branch-diff callbacks disable the lists while
 * diffs are pending and enable them afterwards.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff.Type;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Summary
{
    public class SummaryContentPanel : DockPanel
    {
        internal ChangeListView ChangeListView
        {
            get { return mChangeListView; }
        }

        internal QuestionListView QuestionListView
        {
            get { return mQuestionListView; }
        }

        internal CommentListView CommentListView
        {
            get { return mCommentListView; }
        }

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
        /// Data is refreshed on every call. Only the first call can auto-expand, and only when the
        /// data is not empty. Later calls leave the user's collapsed or expanded state alone.
        /// </summary>
        internal void ShowCommentSummary(
            CommentSummaryData data,
            bool isBranchReview)
        {
            SetCommentSummaryData(data, isBranchReview);

            if (mIsInitialized)
                return;

            mIsInitialized = true;

            if (data.IsEmpty())
                return;

            ExpandPanel();
        }

        internal void OnBeforeBranchDiffsCalculated()
        {
            // Clearing the flag makes the next SetCommentSummaryData disable branch-wide lists
            // again, until OnAfterBranchDiffsCalculated sets it back.
            mAreBranchDiffsAlreadyCalculated = false;

            mChangeListView.Disable();
            mQuestionListView.Disable();

            // The comment list is null until some summary has contained a comment.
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
            mEventExceptionsCatcher.UnsetClickEvent(mCollapseButton, CollapseButton_Click);

            mChangeListView.Dispose();
            mQuestionListView.Dispose();

            if (mCommentListView != null)
                mCommentListView.Dispose();
        }

        void CollapseButton_Click(object sender, EventArgs e)
        {
            // mIsCollapsed starts true, so the first click expands, matching the collapsed layout
            // built in BuildComponents.
            if (!mIsCollapsed)
            {
                CollapsePanel();
                return;
            }

            ExpandPanel();
        }

        void ExpandPanel()
        {
            AdjustPanelAsExpanded();

            SetCollapseButtonMode(
                PlasticImages.Name.Collapse,
                PlasticLocalization.GetString(PlasticLocalization.Name.SummaryCollapseTooltip));

            mIsCollapsed = false;
        }

        void CollapsePanel()
        {
            // The height must be saved before mIsCollapsed becomes true and before the row
            // shrinks. Otherwise SaveRowsHeight would skip the save or record the collapsed
            // height.
            SaveRowsHeight();

            AdjustPanelAsCollapsed();

            SetCollapseButtonMode(
                PlasticImages.Name.Expand,
                PlasticLocalization.GetString(PlasticLocalization.Name.SummaryExpandTooltip));

            mIsCollapsed = true;
        }

        void SaveRowsHeight()
        {
            // A height taken while hidden or collapsed would later be restored as if it were the
            // expanded size, so it is not saved.
            if (!IsVisible || mIsCollapsed)
                return;

            mPanelRowHeight = mPanelRow.ActualHeight;
        }

        void AdjustPanelAsCollapsed()
        {
            mSplitter.IsVisible = false;
            mSplitterRow.Height = new GridLength(0);

            mSeparator.IsVisible = false;

            // The row is animated from the panel's current rendered height down to
            // COLLAPSE_PANEL_HEIGHT (18 + 8 = 26), with the row's MinHeight passed along.
            ControlAnimation.ForGrid.ResizeRow(
                mPanelRow,
                Bounds.Height,
                COLLAPSE_PANEL_HEIGHT,
                mPanelRow.MinHeight,
                this,
                null,
                null);
        }

        void AdjustPanelAsExpanded()
        {
            mSplitterRow.Height = GridLength.Auto;
            mSplitter.IsVisible = true;

            mSeparator.IsVisible = true;

            // -1 means no expanded height has been saved yet, for example on the first expand. In
            // that case the row gets a 0.40 star share without animation.
            if (mPanelRowHeight == -1)
            {
                mPanelRow.Height = new GridLength(
                    COMMENT_SUMMARY_HEIGHT_PERCENT, GridUnitType.Star);
                return;
            }

            ControlAnimation.ForGrid.ResizeRow(
                mPanelRow,
                Bounds.Height,
                mPanelRowHeight,
                mPanelRow.MinHeight,
                this,
                null,
                null);
        }

        void SetCollapseButtonMode(PlasticImages.Name imageName, string toolTip)
        {
            mCollapseButton.Content = ControlBuilder.Images.CreateImage(PlasticImages.GetImage(imageName));
            ToolTip.SetTip(mCollapseButton, toolTip);
        }

        void SetCommentSummaryData(
            CommentSummaryData data,
            bool isBranchReview)
        {
            mHeaderLabel.Text = BuildHeaderTitle.For(data);

            mChangeListView.SetData(data.Changes);
            mQuestionListView.SetData(data.Questions);

            // Visibility is set before SetData so that, when Count > 0, the comment list view
            // already exists by the time it receives data.
            SetVisibilityCommentListArea(data.Comments.Count > 0);

            if (mCommentListView != null)
                mCommentListView.SetData(data.Comments);

            DisableCommentsNavigationIfNeeded(data, isBranchReview);
        }

        /// <summary>
        /// This acts only during a branch review while the branch diffs are not yet calculated. It
        /// disables just the lists whose data has entire-branch items. For example, 2 branch
        /// questions and 0 branch changes disable only the question list.
        /// </summary>
        void DisableCommentsNavigationIfNeeded(
            CommentSummaryData data,
            bool isBranchReview)
        {
            if (!isBranchReview)
                return;

            if (mAreBranchDiffsAlreadyCalculated)
                return;

            if (data.GetEntireBranchChangesCount() > 0)
                mChangeListView.Disable();

            if (data.GetEntireBranchQuestionsCount() > 0)
                mQuestionListView.Disable();

            if (mCommentListView != null && data.GetEntireBranchCommentsCount() > 0)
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

        void ShowCommentListArea()
        {
            // The view is built once and reused. AddSubview ignores a panel that is already
            // present, so repeated shows do not add it twice.
            if (mCommentListView == null)
                BuildCommentListView();

            mSplitView.AddSubview(mCommentListView);
        }

        void HideCommentListArea()
        {
            if (mCommentListView == null)
                return;

            mSplitView.RemoveSubview(mCommentListView);
        }

        void BuildComponents(
            RepositorySpec repSpec,
            IBeforeShowDiffs beforeShowDiffs,
            INavigate navigate)
        {
            // The panel starts collapsed: the splitter is hidden and the row is sized to the
            // header height.
            mSplitter.IsVisible = false;
            mSplitterRow.Height = new GridLength(0);

            mPanelRow.Height = new GridLength(COLLAPSE_PANEL_HEIGHT);

            Panel headerPanel = BuildHeaderPanel();

            mSplitView = new SummarySplitView();

            mChangeListView = new ChangeListView(
                repSpec, beforeShowDiffs, navigate);

            mQuestionListView = new QuestionListView(
                repSpec, beforeShowDiffs, navigate);

            mSplitView.AddSubview(mChangeListView);
            mSplitView.AddSubview(mQuestionListView);

            // First the CollapsePanel and then the SummarySplitView because in RTL layout
            // the panel will acquire all space without any gap

            DockPanel.SetDock(headerPanel, Dock.Bottom);
            Children.Add(headerPanel);

            // Added last, the split view gets the DockPanel's remaining space above the
            // bottom-docked header.
            Children.Add(mSplitView);
        }

        Panel BuildHeaderPanel()
        {
            var headerPanel = new DockPanel();

            mSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();
            // The separator stays hidden while collapsed and is shown only by
            // AdjustPanelAsExpanded.
            mSeparator.IsVisible = false;
            DockPanel.SetDock(mSeparator, Dock.Top);
            headerPanel.Children.Add(mSeparator);

            headerPanel.Children.Add(CreateContentPanel());

            return headerPanel;
        }

        Panel CreateContentPanel()
        {
            var contentPanel = new StackPanel();
            contentPanel.Margin = new Thickness(5);
            contentPanel.Orientation = Orientation.Horizontal;

            // The button starts with the Expand image and tooltip because the panel starts
            // collapsed.
            mCollapseButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Expand),
                PlasticLocalization.GetString(PlasticLocalization.Name.SummaryExpandTooltip),
                COLLAPSE_BUTTON_SIZE);

            mCollapseButton.Padding = new Thickness(0);
            mCollapseButton.MinHeight = 0;
            mCollapseButton.Width = COLLAPSE_BUTTON_SIZE;
            mCollapseButton.Height = COLLAPSE_BUTTON_SIZE;

            mEventExceptionsCatcher.SetClickEvent(mCollapseButton, CollapseButton_Click);

            mHeaderLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.SummaryPanelLabel_Default));

            mHeaderLabel.VerticalAlignment = VerticalAlignment.Center;
            mHeaderLabel.Margin = new Thickness(5, 0, 0, 0);

            contentPanel.Children.Add(mCollapseButton);
            contentPanel.Children.Add(mHeaderLabel);

            return contentPanel;
        }

        void BuildCommentListView()
        {
            mCommentListView = new CommentListView(
                mRepSpec, mBeforeShowDiffs, mNavigate);
        }

        /// <summary>
        /// Lays out subviews in star-sized columns with Auto columns holding vertical splitters
        /// between them, so children alternate panel, splitter, panel. Each new child's column
        /// index equals its child index.
        /// </summary>
        class SummarySplitView : Grid
        {
            internal SummarySplitView()
            {
                ClipToBounds = true;
            }

            internal void AddSubview(Panel panel)
            {
                int position = Children.IndexOf(panel);

                if (position != -1)
                    return;

                if (Children.Count > 0)
                    AddSplitter();

                AddPanel(panel);
            }

            /// <summary>
            /// A panel is removed together with one neighbouring splitter to keep the alternation.
            /// With [A, s, B, s, C], removing C (last, index 4) removes indexes 3–4, and removing A
            /// removes 0–1. A sole child is removed along with its only column.
            /// </summary>
            internal void RemoveSubview(Panel panel)
            {
                int position = Children.IndexOf(panel);

                if (position == -1)
                    return;

                if (Children.Count == 1)
                {
                    Children.RemoveAt(0);
                    ColumnDefinitions.RemoveAt(0);
                    return;
                }

                if (position == Children.Count - 1)
                {
                    Children.RemoveRange(position - 1, 2);
                    ColumnDefinitions.RemoveRange(position - 1, 2);
                    return;
                }

                Children.RemoveRange(position, 2);
                ColumnDefinitions.RemoveRange(position, 2);
            }

            void AddSplitter()
            {
                ColumnDefinitions.Add(new ColumnDefinition(10, GridUnitType.Auto));

                GridSplitter verticalSplitter = ControlBuilder.Splitters.CreateVerticalSplitter();

                // Children.Count before the add is the index the new child gets, and it matches
                // the column just added.
                Grid.SetColumn(verticalSplitter, Children.Count);

                Children.Add(verticalSplitter);
            }

            void AddPanel(Panel panel)
            {
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

                Grid.SetColumn(panel, Children.Count);

                panel.ClipToBounds = true;
                Children.Add(panel);
            }
        }

        bool mIsCollapsed = true;

        bool mIsInitialized;
        bool mAreBranchDiffsAlreadyCalculated;

        Panel mSeparator;
        Button mCollapseButton;
        TextBlock mHeaderLabel;
        SummarySplitView mSplitView;
        ChangeListView mChangeListView;
        QuestionListView mQuestionListView;
        CommentListView mCommentListView;

        /// <summary>
        /// -1 marks that no expanded height has been recorded yet. AdjustPanelAsExpanded then uses
        /// the star share.
        /// </summary>
        double mPanelRowHeight = -1;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly GridSplitter mSplitter;
        readonly RowDefinition mSplitterRow;
        readonly RowDefinition mPanelRow;

        readonly RepositorySpec mRepSpec;
        readonly IBeforeShowDiffs mBeforeShowDiffs;
        readonly INavigate mNavigate;

        const double COMMENT_SUMMARY_HEIGHT_PERCENT = 0.40; 
        const double COLLAPSE_BUTTON_SIZE = 18;
        /// <summary>
        /// The collapsed row height is the button size plus 8, giving 26.
        /// </summary>
        const double COLLAPSE_PANEL_HEIGHT = COLLAPSE_BUTTON_SIZE + 8;
    }
}
