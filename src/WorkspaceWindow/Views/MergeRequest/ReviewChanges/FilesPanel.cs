/*
 * Builds the review-changes view of a merge request and switches what it shows. The view has a
 * header with a diff-mode segment selector and an optional review-status badge, and below it two
 * columns: a panel for the reviewed object and a diff tree with a toolbar. A reviewed
 * ChangesetInfo gets a ReviewChangesetPanel and one segment. Any other object is cast to
 * BranchInfo and gets a ReviewBranchPanel with changeset-by-changeset and entire-branch segments.
 * A user click or an IReviewBranchPanel call changes the segment, which switches the branch
 * panel's view and asks it for diffs; a flag stops code-driven changes from also running the click
 * path.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using Codice.CM.Common;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.FindInFiles;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Type;
using static PlasticAvalonia.WorkspaceWindow.Views.Properties.Header.PropertiesHeaderTitlePanel;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Navigate;

using Image = Avalonia.Controls.Image;
using ToolTip = Avalonia.Controls.ToolTip;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    /// <summary>
    /// Exactly one of mReviewChangesetPanel and mReviewBranchPanel is non-null after construction,
    /// and Dispose, IsBranchReview and the segment handlers depend on that split.
    /// </summary>
    internal class FilesPanel : Grid, IReviewBranchPanel
    {
        /// <summary>
        /// Exposes the controls built in the constructor so that owning code can read and update
        /// them; none of these fields is reassigned after construction.
        /// </summary>
        internal DiffTreeView DiffTreeView { get { return mDiffTreeView; } }
        internal ToggleButton SkipMergeTrackingButton { get { return mSkipMergeTrackingButton; } }
        internal ToggleButton PendingToIntegrateButton { get { return mPendingToIntegrateButton; } }
        internal ReviewBranchPanel ReviewBranchPanel { get { return mReviewBranchPanel; } }
        internal Button FindInFilesButton { get { return mFindInFilesButton; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; }}
        internal ButtonGroup DiffModeButtonGroup { get { return mDiffModeButtonGroup; } }

        /// <summary>
        /// Keeps the find-in-files listener for the click handler, then builds the whole control
        /// tree in one pass; the out parameters of BuildComponents are the only place the control
        /// fields get their values.
        /// </summary>
        internal FilesPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RepObjectInfo reviewedObject,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            StatusPanel statusPanel,
            Window parent,
            IProgressControls progressControls,
            ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            IGetDifferences getDifferences,
            IDelayedSelectionDidChangeListener delayedSelectionDidChangeListener,
            IBeforeSelectionChangeListener beforeSelectionChangeListener,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IFindInFilesListener findInFilesListener)
        {
            mFindInFilesListener = findInFilesListener;

            BuildComponents(
                wkInfo, repSpec, reviewedObject, notifyStatusBar, overlappedView, statusPanel, parent, progressControls, launchDiffs,
                workspaceWindow, beforeShowDiffs, showDiffs, getDifferences, delayedSelectionDidChangeListener, beforeSelectionChangeListener,
                refreshView, registerDiffWindows, pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                out mDiffModeButtonGroup, out mReviewStatusBadge, out mReviewChangesetPanel,
                out mReviewBranchPanel, out mDiffTreeView, out mFindInFilesButton, out
                    mFilterEntry, out mSkipMergeTrackingButton, out mPendingToIntegrateButton);
        }

        /// <summary>
        /// Unhooks the click handler and disposes the tree, filter and button group, then disposes
        /// whichever review panel was created for this review type.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mFindInFilesButton, FindInFilesButton_Click);
            mDiffTreeView.Dispose();
            mFilterEntry.Dispose();
            mDiffModeButtonGroup.Dispose();
            // The segment handler is removed after the group's own Dispose call, so the group must
            // still accept the unset call at that point.
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(mDiffModeButtonGroup, ButtonGroup_SelectedSegmentChanged);

            // A null branch panel means a changeset review, so the changeset panel is the one to
            // release.
            if (IsBranchReview())
                mReviewBranchPanel.Dispose();
            else
                mReviewChangesetPanel.Dispose();
        }

        internal void SetReviewStatus(CodeReviewStatus status)
        {
            // The badge exists only when a StatusPanel was passed in; without one, status updates
            // are silently dropped.
            if (mReviewStatusBadge == null)
                return;

            CodeReviewStatusVisuals.UpdateBadgeStatus(mReviewStatusBadge, status);
        }

        internal bool IsEntireBranchModeSelected()
        {
            // Segment 1 is the entire-branch segment, which exists only in a branch review; a
            // changeset review has only the segment at index 0, so this returns false there.
            return mDiffModeButtonGroup.SelectedSegment == REVIEW_ENTIRE_BRANCH_SEGMENT;
        }

        /// <summary>
        /// Goes through SetSelectedSegment so the change handler does not also call
        /// ShowSelectedChangesetDiffs before the requested changeset and entry are selected. The
        /// null-conditional calls make this only a segment change in a changeset review.
        /// </summary>
        void IReviewBranchPanel.ShowChangesetByChangesetTab(long changesetId, DiffViewEntryDescriptor selectedItem)
        {
            SetSelectedSegment(CHANGESET_BY_CHANGESET_SEGMENT);

            mReviewBranchPanel?.ShowChangesetByChangesetView();
            mReviewBranchPanel?.ReviewChangesetByChangesetModePanel.SelectChangeset(changesetId, selectedItem);
        }

        /// <summary>
        /// Unlike the changeset-by-changeset path, this dereferences the branch panel directly, so
        /// it expects a branch review.
        /// </summary>
        void IReviewBranchPanel.ShowEntireBranchTab(Action afterUpdateDiffs)
        {
            SetSelectedSegment(REVIEW_ENTIRE_BRANCH_SEGMENT);

            mReviewBranchPanel.ShowEntireBranchView();
            // This call passes false and the caller's callback; the user-click path in
            // ButtonGroup_SelectedSegmentChanged passes true and null.
            mReviewBranchPanel.ReviewEntireBranchModePanel.ShowDiffs(false, afterUpdateDiffs);
        }

        /// <summary>
        /// Same test as IsEntireBranchModeSelected, exposed through the interface.
        /// </summary>
        bool IReviewBranchPanel.IsEntireBranchTabSelected()
        {
            return mDiffModeButtonGroup.SelectedSegment == REVIEW_ENTIRE_BRANCH_SEGMENT;
        }

        /// <summary>
        /// The button starts disabled, so this runs only after other code has enabled it through
        /// the FindInFilesButton property.
        /// </summary>
        void FindInFilesButton_Click(object sender, EventArgs e)
        {
            mFindInFilesListener.OnFindInFilesButton();
        }

        void ButtonGroup_SelectedSegmentChanged(object sender, EventArgs args)
        {
            // Set while SetSelectedSegment changes the segment from code; the caller then shows
            // the view itself, and without this guard the diffs would be shown twice.
            if (mIsUpdatingSegments)
                return;

            // Any segment value other than the two constants is ignored.
            switch (mDiffModeButtonGroup.SelectedSegment)
            {
                case CHANGESET_BY_CHANGESET_SEGMENT:
                    mReviewBranchPanel?.ShowChangesetByChangesetView();
                    // In a changeset review the branch panel is null, so both calls do nothing.
                    mReviewBranchPanel?.ReviewChangesetByChangesetModePanel.ShowSelectedChangesetDiffs();
                    break;
                case REVIEW_ENTIRE_BRANCH_SEGMENT:
                    mReviewBranchPanel.ShowEntireBranchView();
                    mReviewBranchPanel.ReviewEntireBranchModePanel.ShowDiffs(true, null);
                    break;
            }
        }

        /// <summary>
        /// The try/finally resets the flag even if the setter throws; a flag left set would make
        /// the handler ignore every later user click.
        /// </summary>
        void SetSelectedSegment(int segment)
        {
            mIsUpdatingSegments = true;
            try
            {
                mDiffModeButtonGroup.SelectedSegment = segment;
            }
            finally
            {
                mIsUpdatingSegments = false;
            }
        }

        bool IsBranchReview()
        {
            // The branch panel is created only when the reviewed object is not a ChangesetInfo.
            return mReviewBranchPanel != null;
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RepObjectInfo reviewedObject,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            StatusPanel statusPanel,
            Window parent,
            IProgressControls progressControls,
            ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            IGetDifferences getDifferences,
            IDelayedSelectionDidChangeListener delayedSelectionDidChangeListener,
            IBeforeSelectionChangeListener beforeSelectionChangeListener,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            out ButtonGroup diffModeButtonGroup,
            out BadgePanel reviewStatusBadge,
            out ReviewChangesetPanel reviewChangesetPanel,
            out ReviewBranchPanel reviewBranchPanel,
            out DiffTreeView diffTreeView,
            out Button findInFilesButton,
            out FilterEntry filterEntry,
            out ToggleButton skipMergeTrackingButton,
            out ToggleButton pendingToIntegrateButton)
        {
            // The header (row 0) and separator (row 1) are auto-sized, and the main content goes
            // in row 2. That row keeps the default star height, so it takes all remaining vertical
            // space.
            RowDefinition headerRow = new RowDefinition() { Height = GridLength.Auto };
            RowDefinition contentsRow = new RowDefinition() { Height = GridLength.Auto };
            RowDefinition statusRow = new RowDefinition();
            // The two outer columns have equal star weights, so they split the width left after
            // the auto-sized splitter evenly; for example, 1000 pixels with a 6-pixel splitter
            // gives 497 pixels to each side.
            ColumnDefinition diffPanelColumn = new ColumnDefinition() { Width = new GridLength(CODE_REVIEW_MODE_WIDTH_PERCENT, GridUnitType.Star) };
            ColumnDefinition splitterColumn = new ColumnDefinition() { Width = GridLength.Auto };
            ColumnDefinition treeViewColumn = new ColumnDefinition() { Width = new GridLength(CODE_REVIEW_MODE_WIDTH_PERCENT, GridUnitType.Star) };

            RowDefinitions.Add(headerRow);
            RowDefinitions.Add(contentsRow);
            RowDefinitions.Add(statusRow);
            ColumnDefinitions.Add(diffPanelColumn);
            ColumnDefinitions.Add(splitterColumn);
            ColumnDefinitions.Add(treeViewColumn);

            // Creating the header also creates the diff-mode button group and the badge, which
            // come back through the out parameters.
            Panel headerPanel = CreateHeaderPanel(
                reviewedObject, statusPanel, out diffModeButtonGroup, out reviewStatusBadge);
            Panel separatorPanelHeader = ControlBuilder.Separators.CreateHorizontalSeparator();
            Control reviewedObjectPanel = CreateReviewedObjectPanel(
                repSpec, reviewedObject, progressControls, launchDiffs, workspaceWindow,
                beforeShowDiffs, showDiffs, getDifferences, out reviewChangesetPanel, out reviewBranchPanel);
            GridSplitter verticalSplitter = ControlBuilder.Splitters.CreateVerticalSplitter();
            Control listViewPanel = CreateDiffTreeViewPanel(
                wkInfo, overlappedView, parent, notifyStatusBar,
                delayedSelectionDidChangeListener, beforeSelectionChangeListener, progressControls,
                refreshView, registerDiffWindows, pendingChangesUpdater,
                incomingChangesUpdater, shelvedChangesUpdater, workspaceWindow,
                out diffTreeView, out findInFilesButton, out filterEntry,
                out skipMergeTrackingButton, out pendingToIntegrateButton);

            // The header and separator span all three columns, so they sit above both the review
            // panel and the tree.
            Grid.SetRow(headerPanel, 0);
            Grid.SetColumn(headerPanel, 0);
            Grid.SetColumnSpan(headerPanel, 3);

            Grid.SetRow(separatorPanelHeader, 1);
            Grid.SetColumn(separatorPanelHeader, 0);
            Grid.SetColumnSpan(separatorPanelHeader, 3);

            // The reviewed-object panel, the splitter and the diff tree share row 2, in columns 0,
            // 1 and 2, so dragging the splitter resizes the two star columns.
            Grid.SetRow(reviewedObjectPanel, 2);
            Grid.SetColumn(reviewedObjectPanel, 0);

            Grid.SetRow(verticalSplitter, 2);
            Grid.SetColumn(verticalSplitter, 1);

            Grid.SetRow(listViewPanel, 2);
            Grid.SetColumn(listViewPanel, 2);

            Children.Add(headerPanel);
            Children.Add(separatorPanelHeader);
            Children.Add(reviewedObjectPanel);
            Children.Add(verticalSplitter);
            Children.Add(listViewPanel);
        }

        /// <summary>
        /// Returns a dock panel holding the segment selector, and, when a status panel is given,
        /// the status button and the review-status badge.
        /// </summary>
        Panel CreateHeaderPanel(
            RepObjectInfo reviewedObject, StatusPanel statusPanel,
            out ButtonGroup diffModeButtonGroup, out BadgePanel reviewStatusBadge)
        {
            DockPanel result = new DockPanel();

            diffModeButtonGroup = ControlBuilder.ButtonGroups.CreateButtonGroup();

            // A changeset review gets one segment, at index 0; a branch review gets two, and their
            // order must match CHANGESET_BY_CHANGESET_SEGMENT and REVIEW_ENTIRE_BRANCH_SEGMENT.
            if (reviewedObject is ChangesetInfo)
            {
                diffModeButtonGroup.AddSegments(PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangesetsTab));
            }
            else
            {
                diffModeButtonGroup.AddSegments(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetByChangesetSegmentTitle),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReviewEntireBranchSegmentTitle));
            }

            ReviewTypeButtonGroupStyle.Set(diffModeButtonGroup);
            // The initial segment is set before the change handler is subscribed, so no diffs are
            // requested during construction.
            diffModeButtonGroup.SelectedSegment = CHANGESET_BY_CHANGESET_SEGMENT;
            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(diffModeButtonGroup, ButtonGroup_SelectedSegmentChanged);

            DockPanelExtensions.AddChildren(
                result, null, diffModeButtonGroup, null, null, null, DockPanelChildrenOrder.RightToLeft);

            // Without a status panel there is no badge, and SetReviewStatus later returns early.
            if (statusPanel == null)
            {
                reviewStatusBadge = null;
                return result;
            }

            reviewStatusBadge = new BadgePanel()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new(5, 0),
                Padding = new(5, 3)
            };

            // The status panel's own button is reused and placed in this header, with its
            // alignment and margin changed to match the badge.
            Button statusButton = statusPanel.Button;
            statusButton.VerticalAlignment = VerticalAlignment.Center;
            statusButton.Margin = new(5, 0);

            // DockPanel places children in the order they are added, so the status button, added
            // first, takes the far right and the badge sits just to its left.
            DockPanel.SetDock(reviewStatusBadge, Dock.Right);
            DockPanel.SetDock(statusButton, Dock.Right);

            result.Children.Add(statusButton);
            result.Children.Add(reviewStatusBadge);

            return result;
        }

        static Control CreateReviewedObjectPanel(
            RepositorySpec repSpec,
            RepObjectInfo reviewedObject,
            IProgressControls progressControls,
            ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            IGetDifferences getDifferences,
            out ReviewChangesetPanel reviewChangesetPanel,
            out ReviewBranchPanel reviewBranchPanel)
        {
            // The runtime type of the reviewed object alone decides which panel is built and which
            // of the two out parameters is null.
            bool isChangesetReview = reviewedObject is ChangesetInfo;

            if (isChangesetReview)
            {
                reviewChangesetPanel = new ReviewChangesetPanel(
                    repSpec,
                    (ChangesetInfo)reviewedObject,
                    progressControls,
                    launchDiffs,
                    workspaceWindow);
                reviewBranchPanel = null;

                return reviewChangesetPanel;
            }

            // Any object that is not a ChangesetInfo is cast to BranchInfo, so another type would
            // throw InvalidCastException here.
            reviewBranchPanel = new ReviewBranchPanel(
                repSpec,
                (BranchInfo)reviewedObject,
                progressControls,
                beforeShowDiffs,
                showDiffs,
                getDifferences,
                launchDiffs,
                workspaceWindow);
            reviewChangesetPanel = null;

            return reviewBranchPanel;
        }

        /// <summary>
        /// Builds the diff tree below a toolbar of two hidden toggles, the find-in-files button and
        /// the filter entry, all wrapped in a borderless container.
        /// </summary>
        Control CreateDiffTreeViewPanel(
            WorkspaceInfo wkInfo,
            OverlappedView overlappedView,
            Window parent,
            NotifyStatusBar notifyStatusBar,
            IDelayedSelectionDidChangeListener listener,
            IBeforeSelectionChangeListener beforeSelectionChangeListener,
            IProgressControls progressControls,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            out DiffTreeView diffTreeView,
            out Button findInFilesButton,
            out FilterEntry filterEntry,
            out ToggleButton skipMergeTrackingButton,
            out ToggleButton pendingToIntegrateButton)
        {
            DockPanel result = new DockPanel();

            diffTreeView = new DiffTreeView(
                wkInfo,
                overlappedView,
                parent,
                notifyStatusBar,
                listener,
                beforeSelectionChangeListener,
                progressControls,
                refreshView,
                registerDiffWindows,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                null,
                false);

            DockPanel buttonsPanel = new DockPanel();

            findInFilesButton = ControlBuilder.Buttons.CreateImageAndTextButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonFind),
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesToolButton),
                18,
                false);
            // Starts disabled, and nothing in this class enables it.
            findInFilesButton.IsEnabled = false;
            mEventExceptionsCatcher.SetClickEvent(findInFilesButton, FindInFilesButton_Click);

            // The filter works on the tree's DiffTree and is also given this panel.
            filterEntry = new FilterEntry(diffTreeView.DiffTree, this);
            filterEntry.Margin = new Thickness(0, 5);

            skipMergeTrackingButton = ControlBuilder.Buttons.CreateToggleButton(PlasticLocalization.GetString(PlasticLocalization.Name.SkipMergeTrackingToggleButton));
            skipMergeTrackingButton.Margin = ControlBuilder.Margin.DefaultRight;
            // Both toggles start hidden; owning code shows them through the
            // SkipMergeTrackingButton and PendingToIntegrateButton properties.
            skipMergeTrackingButton.IsVisible = false;
            ToolTip.SetTip(skipMergeTrackingButton, PlasticLocalization.GetString(PlasticLocalization.Name.SkipMergeTrackingTooltip));

            pendingToIntegrateButton = ControlBuilder.Buttons.CreateToggleButton(PlasticLocalization.GetString(PlasticLocalization.Name.PendingToIntegrateToggleButton));
            pendingToIntegrateButton.Margin = ControlBuilder.Margin.DefaultRight;
            pendingToIntegrateButton.IsVisible = false;
            ToolTip.SetTip(pendingToIntegrateButton, PlasticLocalization.GetString(PlasticLocalization.Name.PendingToIntegrateTooltip));

            // The four toolbar controls are laid out in right-to-left order inside the buttons
            // panel.
            DockPanelExtensions.AddChildren<Control>(
                buttonsPanel,
                null,
                null,
                null,
                new Control[]
                {
                    skipMergeTrackingButton,
                    pendingToIntegrateButton,
                    findInFilesButton,
                    filterEntry
                },
                null,
                DockPanelChildrenOrder.RightToLeft);

            // Puts the buttons panel and the diff tree into the result dock panel in right-to-left
            // order.
            DockPanelExtensions.AddChildren(result, buttonsPanel, null, diffTreeView, null, null, DockPanelChildrenOrder.RightToLeft);

            // A zero-thickness border wraps the panel without drawing a visible edge.
            return ControlBuilder.Borders.CreateBorder(result, new Thickness(0));
        }

        /// <summary>
        /// Each control field is assigned once, through the out parameters of BuildComponents.
        /// </summary>
        ButtonGroup mDiffModeButtonGroup;
        BadgePanel mReviewStatusBadge;
        /// <summary>
        /// Only one of these two panels is non-null, depending on whether a changeset or a branch
        /// is under review.
        /// </summary>
        ReviewChangesetPanel mReviewChangesetPanel;
        ReviewBranchPanel mReviewBranchPanel;
        DiffTreeView mDiffTreeView;
        FilterEntry mFilterEntry;
        Button mFindInFilesButton;
        ToggleButton mSkipMergeTrackingButton;
        ToggleButton mPendingToIntegrateButton;

        /// <summary>
        /// True only while SetSelectedSegment runs; the segment handler reads it to skip changes
        /// made from code.
        /// </summary>
        bool mIsUpdatingSegments;

        readonly IFindInFilesListener mFindInFilesListener;
        /// <summary>
        /// Hooks and unhooks the click and segment handlers, so Dispose must use this same instance
        /// to remove them.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Used as the star weight for both outer columns; only their ratio matters, so the two
        /// sides stay equal.
        /// </summary>
        const double CODE_REVIEW_MODE_WIDTH_PERCENT = 0.5;
        /// <summary>
        /// Segment indices, in the order AddSegments adds them for a branch review.
        /// </summary>
        const int CHANGESET_BY_CHANGESET_SEGMENT = 0;
        const int REVIEW_ENTIRE_BRANCH_SEGMENT = 1;
    }
}
