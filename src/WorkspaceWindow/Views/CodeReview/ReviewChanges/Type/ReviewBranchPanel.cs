/*
 * Hosts a branch review in two modes, changeset by changeset and the entire branch, switched by a
 * two-segment button group above a separator. Both mode panels are built once, and only the active
 * one is kept in the content panel, so switching swaps children instead of rebuilding them. A
 * segment click from the user shows the chosen panel and loads its diffs. The IReviewBranchPanel
 * methods instead select a segment in code, suppress the click handler through
 * mIsUpdatingSegments, and then drive the panel themselves with their own arguments.
 */
using System;

using Avalonia.Controls;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticAvalonia.WorkspaceWindow.Views.Diff.Type;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Navigate;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Type
{
    internal class ReviewBranchPanel : Border, IReviewBranchPanel
    {
        internal ButtonGroup ButtonGroup { get { return mButtonGroup; } }

        internal ReviewBranchPanel(
            RepositorySpec repSpec,
            BranchInfo reviewedBranch,
            IProgressControls progressControls,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            IGetDifferences getDifferences)
        {
            BuildComponents(
                repSpec,
                reviewedBranch,
                progressControls,
                beforeShowDiffs,
                showDiffs,
                getDifferences);

            // Starts in changeset by changeset mode, matching the segment preselected in
            // CreateContentPanel.
            ShowChangesetByChangesetView();
        }

        internal void Refresh(
            DiffViewEntryDescriptor selectedItem,
            Action beforeCalculateBranchDiffs,
            Action afterCalculateBranchDiffs)
        {
            // Both panels are refreshed even though only one is visible. The entire branch panel
            // is told whether it is the one currently selected.
            mReviewChangesetByChangesetModePanel.Refresh();
            mReviewEntireBranchModePanel.Refresh(
                selectedItem,
                mButtonGroup.SelectedSegment == ENTIRE_BRANCH_SEGMENT,
                beforeCalculateBranchDiffs,
                afterCalculateBranchDiffs);
        }

        internal void SetMetadata(DiffViewObjectMetadata metadata)
        {
            // Metadata for anything other than a branch is ignored, and only the entire branch
            // panel receives it.
            if (!(metadata.RepObject is BranchInfo))
                return;

            mReviewEntireBranchModePanel.SetMetadata(metadata);
        }

        internal void Dispose()
        {
            mButtonGroup.Dispose();

            EventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mButtonGroup, ButtonGroup_SelectedSegmentChanged, mEventsTranslator);

            mReviewChangesetByChangesetModePanel.Dispose();
        }

        void IReviewBranchPanel.ShowChangesetByChangesetTab(
            long changesetId,
            DiffViewEntryDescriptor selectedItem)
        {
            // If setting the segment raises the changed event, the guard stops the handler from
            // also loading the current changeset's diffs. This method selects the requested
            // changeset instead.
            SetSelectedSegment(CHANGESET_BY_CHANGESET_SEGMENT);

            ShowChangesetByChangesetView();
            mReviewChangesetByChangesetModePanel.SelectChangeset(
                changesetId, selectedItem);
        }

        void IReviewBranchPanel.ShowEntireBranchTab(Action afterUpdateDiffs)
        {
            SetSelectedSegment(ENTIRE_BRANCH_SEGMENT);

            ShowEntireBranchView();
            // The first argument is false to force a recalculation, unlike a manual segment click,
            // which reuses diffs that are already loaded.
            mReviewEntireBranchModePanel.ShowDiffs(
                false,
                afterUpdateDiffs);
        }

        bool IReviewBranchPanel.IsEntireBranchTabSelected()
        {
            return mButtonGroup.SelectedSegment == ENTIRE_BRANCH_SEGMENT;
        }

        /// <summary>
        /// Raises mIsUpdatingSegments around the assignment so that the changed handler ignores it.
        /// The finally block clears the flag even if the assignment throws.
        /// </summary>
        void SetSelectedSegment(int segment)
        {
            mIsUpdatingSegments = true;

            try
            {
                mButtonGroup.SelectedSegment = segment;
            }
            finally
            {
                mIsUpdatingSegments = false;
            }
        }

        void ButtonGroup_SelectedSegmentChanged(
            object sender,
            EventArgs args)
        {
            // Selections made in code are skipped here, because their callers show the view and
            // load the diffs themselves.
            if (mIsUpdatingSegments)
                return;

            switch (mButtonGroup.SelectedSegment)
            {
                case CHANGESET_BY_CHANGESET_SEGMENT:
                    ShowChangesetByChangesetView();
                    mReviewChangesetByChangesetModePanel.ShowSelectedChangesetDiffs();
                    break;
                case ENTIRE_BRANCH_SEGMENT:
                    ShowEntireBranchView();
                    // Passes no follow-up action, unlike ShowEntireBranchTab.
                    mReviewEntireBranchModePanel.ShowDiffs(true, null);
                    break;
            }
        }

        void ShowChangesetByChangesetView()
        {
            // The previous changeset selection is cleared every time this view is shown, including
            // the first call from the constructor.
            mReviewChangesetByChangesetModePanel.CleanPreviousSelection();

            mContentPanel.Children.Remove(mReviewEntireBranchModePanel);

            // The Contains check keeps the panel from being added a second time when this mode is
            // already showing.
            if (mContentPanel.Children.Contains(mReviewChangesetByChangesetModePanel))
                return;

            mContentPanel.Children.Add(mReviewChangesetByChangesetModePanel);
        }

        void ShowEntireBranchView()
        {
            mContentPanel.Children.Remove(mReviewChangesetByChangesetModePanel);

            if (mContentPanel.Children.Contains(mReviewEntireBranchModePanel))
                return;

            mContentPanel.Children.Add(mReviewEntireBranchModePanel);
        }

        void BuildComponents(
            RepositorySpec repSpec,
            BranchInfo reviewedBranch,
            IProgressControls progressControls,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            IGetDifferences getDifferences)
        {
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.ForesightManager);

            mContentPanel = CreateContentPanel(
                repSpec,
                reviewedBranch,
                progressControls,
                beforeShowDiffs,
                showDiffs,
                getDifferences);

            Child = mContentPanel;
        }

        Panel CreateContentPanel(
            RepositorySpec repSpec,
            BranchInfo reviewedBranch,
            IProgressControls progressControls,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            IGetDifferences getDifferences)
        {
            // Children dock in the order they are added: buttons, then separator, both at the top.
            // The mode panel, added later, becomes the last child and takes the remaining space
            // under Avalonia's default last-child fill.
            DockPanel result = new DockPanel();
            mButtonGroup = ButtonGroups.CreateButtonGroup();
            mButtonGroup.AddSegments(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffSelectedButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffEntireBranchButton));

            ReviewTypeButtonGroupStyle.Set(mButtonGroup);

            // The initial segment is set before the handler is attached, so this assignment does
            // not run the handler.
            mButtonGroup.SelectedSegment = CHANGESET_BY_CHANGESET_SEGMENT;

            EventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                mButtonGroup, ButtonGroup_SelectedSegmentChanged, mEventsTranslator);

            Panel separator = Separators.CreateHorizontalSeparator();

            DockPanel.SetDock(mButtonGroup, Dock.Top);
            DockPanel.SetDock(separator, Dock.Top);

            // The mode panels are created here but not added. ShowChangesetByChangesetView in the
            // constructor adds the first one.
            mReviewChangesetByChangesetModePanel = new ReviewChangesetByChangesetPanel(
                repSpec,
                reviewedBranch,
                progressControls,
                beforeShowDiffs,
                showDiffs,
                getDifferences);

            mReviewEntireBranchModePanel = new ReviewEntireBranchPanel(
                repSpec,
                reviewedBranch,
                showDiffs,
                getDifferences);

            result.Children.Add(mButtonGroup);
            result.Children.Add(separator);
            return result;
        }

        private readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        bool mIsUpdatingSegments;
        ButtonGroup mButtonGroup;
        ReviewChangesetByChangesetPanel mReviewChangesetByChangesetModePanel;
        ReviewEntireBranchPanel mReviewEntireBranchModePanel;
        Panel mContentPanel;

        /// <summary>
        /// Segment indices follow the order of the labels passed to AddSegments.
        /// </summary>
        const int CHANGESET_BY_CHANGESET_SEGMENT = 0;
        const int ENTIRE_BRANCH_SEGMENT = 1;
    }
}
