/*
 * Builds and drives a details side panel for a selected repository object: a properties panel, an
 * attributes panel, an optional merge request section, a diff mode selector and a collapsible
 * differences area that hosts either an embedded diff panel or an embedded browse-repository
 * panel. Three factory methods choose which optional parts exist, and the private constructor
 * hands that choice to BuildComponents, which creates every control once and stores it in readonly
 * fields. Callers then push selections through UpdateSelectedObject, which records whether a
 * branch, top-level branch or label is chosen and recomputes what is visible; Clear swaps in an
 * empty-state panel instead. Child controls call back through the implemented listener interfaces,
 * and the differences expander's events toggle the embedded panels and the external diff viewer.
 * Dispose detaches the expander handlers and disposes the child panels.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;

using PlasticAvalonia.WorkspaceWindow.Views.Diff;

using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;

using AppUiFramework.ControlBuilder;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo
{
    /// <summary>
    /// Implements the three listener interfaces so that the diff panel, the mode selector and the
    /// properties header can call back into this view; BuildContentPanel passes this instance to
    /// those children when it creates them.
    /// </summary>
    internal class DetailsView : DockPanel,
        DiffPanel.ICalculateMainBranchDiffsListener,
        DiffModeSelector.IDiffModeListener,
        PropertiesHeaderTitlePanel.ILaunchDiffs
    {
        /// <summary>
        /// Read-only access to the built controls. MergeRequestSection and
        /// MergeRequestSectionExpander are null unless all merge request dependencies were
        /// supplied, and DiffPanel is null for the labels variant, so callers must check them
        /// before use.
        /// </summary>
        internal Panel ContentPanel { get { return mContentPanel; } }
        internal Panel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal PropertiesPanel PropertiesPanel { get { return mPropertiesPanel; } }
        internal RepObjectAttributesPanel AttributesPanel { get { return mAttributesPanel; } }
        internal BranchDetailsMergeRequestSection MergeRequestSection { get { return mMergeRequestSection; } }
        internal Expander MergeRequestSectionExpander { get { return mMergeRequestSectionExpander; } }
        internal DiffPanel DiffPanel { get { return mDiffPanel; } }
        internal DiffModeSelector DiffModeSelector { get { return mDiffModeSelector; } }
        internal Expander DifferencesExpander { get { return mDifferencesExpander; } }

        internal const int MIN_WIDTH = 332;
        internal const double DEFAULT_WIDTH_RATIO = 0.27;

        /// <summary>
        /// General factory: always creates the diff panel and lets the caller decide on the browse
        /// panel. It passes the merge request dependencies through, so the merge request section
        /// exists only when the loader, launcher, help events and progress controls are all
        /// non-null.
        /// </summary>
        internal static DetailsView Build(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            DiffViewer diffViewer,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            DiffPanel.IDiffViewerContainer diffViewerContainer,
            PlasticWindow window,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            IProgressControls progressControls,
            string calculateEmbeddedContentFeatureEventName,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            AsyncMergeRequestLoader mergeRequestLoader,
            bool bNeedsBrowseRepositoryPanel)
        {
            return new DetailsView(
                repSpec,
                wkInfo,
                diffViewer,
                overlappedView,
                notifyStatusBar,
                registerDiffWindows,
                refreshView,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                diffViewerContainer,
                window,
                guiHelpEvents,
                progressControls,
                calculateEmbeddedContentFeatureEventName,
                mergeRequestWindowLauncher,
                mergeRequestLoader,
                true,
                bNeedsBrowseRepositoryPanel);
        }

        /// <summary>
        /// Changesets variant: a diff panel, no browse panel, and null help, progress and merge
        /// request arguments, so TryBuildMergeRequestSection returns null and both merge request
        /// members stay null.
        /// </summary>
        internal static DetailsView BuildForChangesetsView(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            DiffViewer diffViewer,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            DiffPanel.IDiffViewerContainer diffViewerContainer,
            PlasticWindow window)
        {
            return new DetailsView(
                repSpec,
                wkInfo,
                diffViewer,
                overlappedView,
                notifyStatusBar,
                registerDiffWindows,
                refreshView,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                diffViewerContainer,
                window,
                null,
                null,
                "embedded diff from changesets",
                null,
                null,
                true,
                false);
        }

        /// <summary>
        /// Labels variant: no diff viewer, no diff viewer container and no diff panel, but a browse
        /// panel, which is what the differences area shows when a label is selected. Merge request
        /// parts are left out as in the changesets variant.
        /// </summary>
        internal static DetailsView BuildForLabelsView(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IWorkspaceWindow workspaceWindow,
            PlasticWindow window)
        {
            return new DetailsView(
                repSpec,
                wkInfo,
                null,
                overlappedView,
                notifyStatusBar,
                registerDiffWindows,
                refreshView,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                null,
                window,
                null,
                null,
                "embedded browse repository from labels",
                null,
                null,
                false,
                true);
        }

        /// <summary>
        /// Stores the collaborators later needed to launch diff windows, then builds all controls.
        /// The readonly fields can be filled through out arguments of BuildComponents only because
        /// that call runs inside the constructor.
        /// </summary>
        DetailsView(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            DiffViewer diffViewer,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            DiffPanel.IDiffViewerContainer diffViewerContainer,
            PlasticWindow window,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            IProgressControls progressControls,
            string calculateEmbeddedContentFeatureEventName,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            AsyncMergeRequestLoader mergeRequestLoader,
            bool bNeedsDiffPanel,
            bool bNeedsBrowseRepositoryPanel)
        {
            mRepSpec = repSpec;
            mWkInfo = wkInfo;
            mDiffViewerContainer = diffViewerContainer;
            mRegisterDiffWindows = registerDiffWindows;
            mRefreshView = refreshView;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;

            BuildComponents(
                repSpec,
                wkInfo,
                diffViewer,
                overlappedView,
                notifyStatusBar,
                workspaceWindow,
                diffViewerContainer,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                window,
                guiHelpEvents,
                progressControls,
                mergeRequestLoader,
                mergeRequestWindowLauncher,
                bNeedsDiffPanel,
                bNeedsBrowseRepositoryPanel,
                calculateEmbeddedContentFeatureEventName,
                out mContentPanel,
                out mEmptyStatePanel,
                out mPropertiesPanel,
                out mAttributesPanel,
                out mMergeRequestSection,
                out mMergeRequestSectionExpander,
                out mDiffModeSelector,
                out mDiffModeSeparator,
                out mDifferencesExpander,
                out mDiffPanel,
                out mBrowsePanel);
        }

        /// <summary>
        /// Switches the repository for this view and its properties, attributes and merge request
        /// children without changing the selection; the merge request section is skipped when
        /// absent. The diff and browse panels are not touched here and get the spec with the next
        /// UpdateSelectedObject.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;

            mPropertiesPanel.UpdateRepositorySpec(repSpec);
            mAttributesPanel.UpdateRepositorySpec(repSpec);
            mMergeRequestSection?.UpdateRepositorySpec(repSpec);
        }

        /// <summary>
        /// Convenience overload that keeps the repository last stored in mRepSpec.
        /// </summary>
        internal void UpdateSelectedObject(RepObjectInfo selectedObjectInfo)
        {
            UpdateSelectedObject(
                mRepSpec,
                selectedObjectInfo);
        }

        /// <summary>
        /// Main entry for a new selection. The three flags are set first because every visibility
        /// helper called further down reads them.
        /// </summary>
        internal void UpdateSelectedObject(
            RepositorySpec repSpec,
            RepObjectInfo selectedObjectInfo)
        {
            mRepSpec = repSpec;

            // Branches and labels are told apart by runtime type; any other object, such as a
            // changeset, leaves both flags false.
            mbIsBranchSelected = selectedObjectInfo is BranchInfo;
            mbIsLabelSelected = selectedObjectInfo is MarkerExtendedInfo;

            // The cast runs only when the branch check passed, because && short-circuits.
            mbIsTopLevelBranchSelected = mbIsBranchSelected
                && BranchOperations.IsTopLevelBranch((BranchInfo)selectedObjectInfo);

            // For a branch, the mode selector is put back on segment 0, the segment this class
            // treats as showing diff content, so each branch selection starts there.
            if (mbIsBranchSelected && mDiffModeSelector.SelectedSegment != 0)
                mDiffModeSelector.ButtonGroup.SelectedSegment = 0;

            // Showing the expander undoes the hiding that SelectedSegmentChanged applies for other
            // segments. For a label the header names the labelled changeset: changeset 42 gives an
            // argument built as "cs:42@" followed by the repository display string.
            mDifferencesExpander.IsVisible = true;
            mDifferencesExpander.Header = mbIsLabelSelected ?
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelsTitle,
                    string.Format("cs:{0}@{1}",
                    ((MarkerInfo)selectedObjectInfo).Changeset,
                    mRepSpec.ToDisplayString())) :
                PlasticLocalization.GetString(PlasticLocalization.Name.DifferencesTitle);

            // Replaces the empty-state panel that Clear put in with the content panel, and only
            // when needed, so repeated selections do not detach and reattach the whole content
            // tree.
            if (Children.Count != 1 || Children[0] != mContentPanel)
            {
                Children.Clear();
                Children.Add(mContentPanel);
            }

            // The embedded panels are updated before UpdatePropertiesVisibility, which also hides
            // or shows the attributes panel and sets the expander margin from it.
            UpdateDiffPanelVisibility(repSpec, selectedObjectInfo);
            UpdateBrowseRepositoryPanelVisibility(repSpec, selectedObjectInfo);
            UpdatePropertiesVisibility();
            mPropertiesPanel.UpdateRepositorySpec(repSpec);
            mPropertiesPanel.UpdateSelectedObject(selectedObjectInfo);
            mAttributesPanel.UpdateRepositorySpec(repSpec);
            // Attributes are loaded by object id, not from the whole info object.
            mAttributesPanel.UpdateInfo(selectedObjectInfo.Id);
            // Recomputes the expander gap once the attributes panel has received the new object.
            UpdateDifferencesExpanderMargin();

            // Last, the merge request section is loaded or cleared according to the branch flags
            // set above.
            UpdateMergeRequestSection(repSpec, selectedObjectInfo);
        }

        /// <summary>
        /// Collapses the differences area on request from a close button, but does nothing when it
        /// is already collapsed or when the mode selector is on segment 1. Setting IsExpanded to
        /// false leads to DifferencesExpander_Collapsed through the handler registered in
        /// BuildContentPanel.
        /// </summary>
        internal void CollapseDifferencesFromCloseButton()
        {
            if (!mDifferencesExpander.IsExpanded)
                return;

            if (mDiffModeSelector.SelectedSegment == 1)
                return;

            mDifferencesExpander.IsExpanded = false;
        }

        /// <summary>
        /// Reloads only the properties and attributes; the embedded diff and browse panels refresh
        /// when the differences expander is expanded.
        /// </summary>
        internal void Refresh()
        {
            mPropertiesPanel.Refresh();
            mAttributesPanel.Refresh();
        }

        /// <summary>
        /// Resets the selection flags and every child, collapses the differences area and shows the
        /// empty-state panel in place of the content. If the expander was expanded, collapsing it
        /// also runs the collapsed handler, which hides the embedded panels and the external diff
        /// viewer.
        /// </summary>
        internal void Clear()
        {
            mbIsBranchSelected = false;
            mbIsLabelSelected = false;
            mbIsTopLevelBranchSelected = false;

            mPropertiesPanel.Clear();
            mAttributesPanel.Clear();
            mMergeRequestSection?.Clear();

            mDiffModeSelector.IsVisible = false;
            if (mDiffPanel != null)
                mDiffPanel.Clear();
            mDifferencesExpander.IsExpanded = false;
            mBrowsePanel?.Clear();

            Children.Clear();
            Children.Add(mEmptyStatePanel);
        }

        /// <summary>
        /// Detaches the three expander handlers registered in BuildContentPanel through the same
        /// catcher, then disposes the children, null-checking the optional ones.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetTappedEvent(
                mDifferencesExpander, DifferencesExpander_Clicked);
            mEventExceptionsCatcher.UnsetExpandedEvent(
                mDifferencesExpander, DifferencesExpander_Expanded);
            mEventExceptionsCatcher.UnsetCollapsedEvent(
                mDifferencesExpander, DifferencesExpander_Collapsed);

            mDiffModeSelector.Dispose();
            mDiffPanel?.Dispose();
            ((IDisposable)mBrowsePanel)?.Dispose();

            mPropertiesPanel.Dispose();
            mAttributesPanel.Dispose();
            mMergeRequestSection?.Dispose();
        }

        /// <summary>
        /// Called back by the diff panel when the properties should be re-evaluated; it reruns the
        /// same visibility rules as a selection change.
        /// </summary>
        void DiffPanel.ICalculateMainBranchDiffsListener.UpdatePropertiesVisibility()
        {
            UpdatePropertiesVisibility();
        }

        /// <summary>
        /// Reacts to a mode change. Segment 0 shows the differences expander and syncs the external
        /// diff viewer with its expanded state; any other segment hides the expander.
        /// </summary>
        void DiffModeSelector.IDiffModeListener.SelectedSegmentChanged()
        {
            UpdatePropertiesVisibility();

            bool bIsShowingDiffContent = mDiffModeSelector.SelectedSegment == 0;
            mDifferencesExpander.IsVisible = bIsShowingDiffContent;

            if (bIsShowingDiffContent)
                mDiffViewerContainer?.SetDiffViewerVisible(
                    mDifferencesExpander.IsExpanded, false);

            if (mDiffPanel == null)
                return;

            // The diff panel stays visible on other segments even when the expander is collapsed.
            // Example: segment 1 collapsed gives !false || false = true, so it shows; segment 0
            // collapsed gives false || false = false, so it hides.
            mDiffPanel.IsVisible = !bIsShowingDiffContent || mDifferencesExpander.IsExpanded;
            mDiffPanel.DifferencesLogic.OnDiffModeChanged();
        }

        /// <summary>
        /// Opens branch differences in a separate diff window, using the stored workspace,
        /// repository, updaters and window.
        /// </summary>
        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchBranchDiffs(BranchInfo branchInfo)
        {
            DiffWindow.LaunchBranchDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                branchInfo);
        }

        /// <summary>
        /// For a label, when a browse panel exists, the changeset is opened in the overlapped
        /// browse view instead of a diff window; in every other case a changeset diff window is
        /// launched.
        /// </summary>
        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchChangesetDiffs(long changesetId)
        {
            if (mbIsLabelSelected && mBrowsePanel != null)
            {
                mBrowsePanel.OpenInOverlappedView(
                    mRepSpec,
                    changesetId);
                return;
            }

            DiffWindow.LaunchChangesetDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                changesetId);
        }

        /// <summary>
        /// Does nothing without a diff panel. The panel shows only for non-label selections while
        /// the expander is expanded, and the external viewer follows the same flag; the panel
        /// receives the new object even while hidden, so it is current once expanded.
        /// </summary>
        void UpdateDiffPanelVisibility(
            RepositorySpec repSpec,
            RepObjectInfo selectedObjectInfo)
        {
            if (mDiffPanel == null)
                return;

            bool isVisible = !mbIsLabelSelected && mDifferencesExpander.IsExpanded;
            mDiffPanel.IsVisible = isVisible;
            mDiffViewerContainer?.SetDiffViewerVisible(isVisible, false);

            mDiffPanel.UpdateSelectedObject(repSpec, selectedObjectInfo);
        }

        /// <summary>
        /// Mirror of the diff rule: the browse panel shows only for a label while the expander is
        /// expanded, and is fed the labelled changeset. For other selections it is hidden and keeps
        /// its previous content.
        /// </summary>
        void UpdateBrowseRepositoryPanelVisibility(
            RepositorySpec repSpec,
            RepObjectInfo selectedObjectInfo)
        {
            if (mBrowsePanel == null)
                return;

            mBrowsePanel.IsVisible = mbIsLabelSelected && mDifferencesExpander.IsExpanded;

            if (mbIsLabelSelected)
                mBrowsePanel.UpdateInfo(repSpec,
                    ((MarkerInfo)selectedObjectInfo).Changeset);
        }

        /// <summary>
        /// Applies the visibility rules derived from the three selection flags and the current mode
        /// segment.
        /// </summary>
        void UpdatePropertiesVisibility()
        {
            bool bIsShowingDiffContent = mDiffModeSelector.SelectedSegment == 0;

            // True for a branch that is not a label; this alone drives the mode selector, its
            // button group and the separator, so they appear only for branches.
            bool bIsAnyBranchSelectedAndNotShowingDiffContent =
                mbIsBranchSelected && !mbIsLabelSelected;

            // Properties and attributes show for any non-branch, for a label, or for a branch on
            // segment 0. Example: a branch on segment 1 gives !true || false || false = false,
            // hiding both.
            bool isVisible = !mbIsBranchSelected
                || bIsShowingDiffContent || mbIsLabelSelected;

            mDiffModeSelector.ButtonGroup.IsVisible =
                bIsAnyBranchSelectedAndNotShowingDiffContent;
            mDiffModeSelector.IsVisible =
                bIsAnyBranchSelectedAndNotShowingDiffContent;
            mDiffModeSeparator.IsVisible =
                bIsAnyBranchSelectedAndNotShowingDiffContent;

            mPropertiesPanel.IsVisible = isVisible;
            mAttributesPanel.IsVisible = isVisible;

            // The merge request section needs the properties to be visible and a branch that is
            // not top level; the section and its expander are null-checked because either may not
            // exist.
            bool isMergeRequestSectionVisible =
                isVisible && mbIsBranchSelected && !mbIsTopLevelBranchSelected;
            if (mMergeRequestSection != null)
                mMergeRequestSection.IsVisible = isMergeRequestSectionVisible;
            if (mMergeRequestSectionExpander != null)
                mMergeRequestSectionExpander.IsVisible = isMergeRequestSectionVisible;

            UpdateDifferencesExpanderMargin();
        }

        /// <summary>
        /// Keeps a 10-pixel gap above the differences expander: when the attributes panel is
        /// visible, its own top margin of 10 supplies the gap, so the expander's top margin drops
        /// to 0.
        /// </summary>
        void UpdateDifferencesExpanderMargin()
        {
            mDifferencesExpander.Margin = new Thickness(
                0,
                mAttributesPanel.IsVisible ? 0 : 10,
                0,
                0);
        }

        /// <summary>
        /// Loads merge request data only for a non-top-level branch; for any other selection the
        /// section is cleared so data from a previous branch does not stay on screen.
        /// </summary>
        void UpdateMergeRequestSection(
            RepositorySpec repSpec,
            RepObjectInfo selectedObjectInfo)
        {
            if (mMergeRequestSection == null)
                return;

            if (!mbIsBranchSelected || mbIsTopLevelBranchSelected)
            {
                mMergeRequestSection.Clear();
                return;
            }

            mMergeRequestSection.UpdateRepositorySpec(repSpec);
            mMergeRequestSection.UpdateSelectedBranch((BranchInfo)selectedObjectInfo);
        }

        /// <summary>
        /// Records a usage event on tap. The name comes from the expander's IsExpanded value at the
        /// time of the tap together with the label flag; see GetEventName.
        /// </summary>
        void DifferencesExpander_Clicked(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                GetEventName(
                    mDifferencesExpander.IsExpanded,
                    mbIsLabelSelected));
        }

        /// <summary>
        /// On expand, shows exactly one embedded panel according to the label flag and refreshes
        /// that one; the external diff viewer is made visible only for non-label selections.
        /// </summary>
        void DifferencesExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (!mbIsLabelSelected)
                mDiffViewerContainer?.SetDiffViewerVisible(true, false);

            if (mDiffPanel != null)
            {
                mDiffPanel.IsVisible = !mbIsLabelSelected;
                if (!mbIsLabelSelected)
                    mDiffPanel.Refresh();
            }

            if (mBrowsePanel != null)
            {
                mBrowsePanel.IsVisible = mbIsLabelSelected;
                if (mbIsLabelSelected)
                    mBrowsePanel.Refresh();
            }
        }

        /// <summary>
        /// On collapse, hides the external diff viewer and both embedded panels whatever the
        /// selection.
        /// </summary>
        void DifferencesExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            mDiffViewerContainer?.SetDiffViewerVisible(false, false);

            if (mDiffPanel != null)
                mDiffPanel.IsVisible = false;

            if (mBrowsePanel != null)
                mBrowsePanel.IsVisible = false;
        }

        /// <summary>
        /// Sets the background, builds the content panel with all its parts, then the empty-state
        /// panel. Neither panel is added to Children here, so the view stays empty until
        /// UpdateSelectedObject or Clear adds one.
        /// </summary>
        void BuildComponents(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            DiffViewer diffViewer,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            IWorkspaceWindow workspaceWindow,
            DiffPanel.IDiffViewerContainer diffViewerContainer,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            PlasticWindow window,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            IProgressControls progressControls,
            AsyncMergeRequestLoader mergeRequestLoader,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            bool bNeedsDiffPanel,
            bool bNeedsBrowseRepositoryPanel,
            string calculateEmbeddedContentFeatureEventName,
            out Panel contentPanel,
            out Panel emptyStatePanel,
            out PropertiesPanel propertiesPanel,
            out RepObjectAttributesPanel attributesPanel,
            out BranchDetailsMergeRequestSection mergeRequestSection,
            out Expander mergeRequestSectionExpander,
            out DiffModeSelector diffModeSelector,
            out Control diffModeSeparator,
            out Expander differencesExpander,
            out DiffPanel diffPanel,
            out BrowseRepositoryPanel browseRepositoryPanel)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Neutral03);

            contentPanel = BuildContentPanel(
                repSpec,
                wkInfo,
                diffViewer,
                overlappedView,
                notifyStatusBar,
                workspaceWindow,
                diffViewerContainer,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                window,
                guiHelpEvents,
                progressControls,
                mergeRequestLoader,
                mergeRequestWindowLauncher,
                bNeedsDiffPanel,
                bNeedsBrowseRepositoryPanel,
                calculateEmbeddedContentFeatureEventName,
                out propertiesPanel,
                out attributesPanel,
                out mergeRequestSection,
                out mergeRequestSectionExpander,
                out diffModeSelector,
                out diffModeSeparator,
                out differencesExpander,
                out diffPanel,
                out browseRepositoryPanel);

            emptyStatePanel = BuildEmptyStatePanel();
        }

        /// <summary>
        /// Builds the content DockPanel. Children dock to the top in collection order, and the last
        /// child, the files grid, fills the remaining space through DockPanel's default last-child
        /// fill.
        /// </summary>
        DockPanel BuildContentPanel(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            DiffViewer diffViewer,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            IWorkspaceWindow workspaceWindow,
            DiffPanel.IDiffViewerContainer diffViewerContainer,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            PlasticWindow window,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            IProgressControls progressControls,
            AsyncMergeRequestLoader mergeRequestLoader,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            bool bNeedsDiffPanel,
            bool bNeedsBrowseRepositoryPanel,
            string calculateEmbeddedContentFeatureEventName,
            out PropertiesPanel propertiesPanel,
            out RepObjectAttributesPanel attributesPanel,
            out BranchDetailsMergeRequestSection mergeRequestSection,
            out Expander mergeRequestSectionExpander,
            out DiffModeSelector diffModeSelector,
            out Control diffModeSeparator,
            out Expander differencesExpander,
            out DiffPanel diffPanel,
            out BrowseRepositoryPanel browseRepositoryPanel)
        {
            DockPanel result = new DockPanel();

            // Passing this lets the properties header call back through ILaunchDiffs.
            propertiesPanel = new PropertiesPanel(
                repSpec, this, workspaceWindow, true, false);

            DockPanel.SetDock(propertiesPanel, Dock.Top);
            result.Children.Add(propertiesPanel);

            attributesPanel = new RepObjectAttributesPanel(
                repSpec, workspaceWindow, window, true, true);

            // Hidden until UpdatePropertiesVisibility decides; its top margin is the gap that
            // UpdateDifferencesExpanderMargin relies on.
            attributesPanel.Margin = new Thickness(0, 10, 0, 0);
            attributesPanel.IsVisible = false;

            DockPanel.SetDock(attributesPanel, Dock.Top);
            result.Children.Add(attributesPanel);

            mergeRequestSection = TryBuildMergeRequestSection(
                repSpec,
                wkInfo,
                window,
                guiHelpEvents,
                progressControls,
                mergeRequestLoader,
                mergeRequestWindowLauncher);

            // Assigned even when no section is built, because every out parameter must be set
            // before returning.
            mergeRequestSectionExpander = null;

            if (mergeRequestSection != null)
            {
                mergeRequestSectionExpander = Expanders.CreateExpander(
                    mergeRequestSection);

                TextBlock headerLabel = TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeRequestExtendedInfoHeaderTitle));
                headerLabel.FontWeight = FontWeight.Bold;

                mergeRequestSectionExpander.Header = headerLabel;
                mergeRequestSectionExpander.HorizontalContentAlignment =
                    HorizontalAlignment.Stretch;
                mergeRequestSectionExpander.BorderThickness =
                    new Thickness(0, 1, 0, 0);
                // Expanded by default but hidden until a non-top-level branch is selected.
                mergeRequestSectionExpander.IsExpanded = true;
                mergeRequestSectionExpander.IsVisible = false;

                DockPanel.SetDock(mergeRequestSectionExpander, Dock.Top);
                result.Children.Add(mergeRequestSectionExpander);
            }

            diffModeSelector = new DiffModeSelector(this);
            diffModeSelector.Margin = AppUiFramework.ControlBuilder.Margin.DefaultVertical;

            DockPanel.SetDock(diffModeSelector, Dock.Top);
            // Inserted at index 0 and 1 instead of appended, so the selector and separator dock
            // above the properties panel although they are created after it.
            result.Children.Insert(0, diffModeSelector);

            diffModeSeparator = Separators.CreateHorizontalSeparator();

            DockPanel.SetDock(diffModeSeparator, Dock.Top);
            result.Children.Insert(1, diffModeSeparator);

            // The expander's content is an empty placeholder; the diff and browse panels live in
            // the files grid below it, and the expander only drives their visibility through its
            // events.
            differencesExpander = Expanders.CreateExpander(new Control());
            differencesExpander.Header =
                PlasticLocalization.GetString(PlasticLocalization.Name.DifferencesTitle);
            differencesExpander.BorderThickness = new Thickness(0, 1);
            differencesExpander.FontWeight = FontWeight.Bold;
            differencesExpander.Margin = new Thickness(0, 10, 0, 0);
            differencesExpander.IsExpanded = false;

            // Handlers are registered through the exceptions catcher, so Dispose must unset them
            // through the same object.
            mEventExceptionsCatcher.SetTappedEvent(
                differencesExpander, DifferencesExpander_Clicked);
            mEventExceptionsCatcher.SetExpandedEvent(
                differencesExpander, DifferencesExpander_Expanded);
            mEventExceptionsCatcher.SetCollapsedEvent(
                differencesExpander, DifferencesExpander_Collapsed);

            DockPanel.SetDock(differencesExpander, Dock.Top);
            result.Children.Add(differencesExpander);

            // Grid children share one cell, so the diff and browse panels overlap and the
            // visibility rules decide which one is seen.
            Grid filesPanel = new Grid();

            diffPanel = null;

            if (bNeedsDiffPanel)
            {
                // This view is passed three times, in the positions where DiffPanel expects
                // listener callbacks, together with the mode selector it reads the segment from.
                diffPanel = new DiffPanel(
                    wkInfo, repSpec,
                    diffViewer,
                    overlappedView,
                    notifyStatusBar,
                    window,
                    this,
                    diffModeSelector,
                    this,
                    workspaceWindow,
                    this,
                    diffViewerContainer,
                    calculateEmbeddedContentFeatureEventName);

                // Hidden until the expander is expanded for a non-label selection.
                diffPanel.IsVisible = false;
                filesPanel.Children.Add(diffPanel);
            }

            browseRepositoryPanel = null;

            if (bNeedsBrowseRepositoryPanel)
            {
                browseRepositoryPanel = new BrowseRepositoryPanel(
                    wkInfo, window,
                    pendingChangesUpdater,
                    incomingChangesUpdater,
                    shelvedChangesUpdater,
                    overlappedView,
                    notifyStatusBar,
                    calculateEmbeddedContentFeatureEventName,
                    false,
                    true);
                // Hidden until the expander is expanded while a label is selected.
                browseRepositoryPanel.IsVisible = false;
                filesPanel.Children.Add(browseRepositoryPanel);
            }

            result.Children.Add(filesPanel);

            return result;
        }

        /// <summary>
        /// Returns null unless all four merge request dependencies are present; repSpec, wkInfo and
        /// window are not checked.
        /// </summary>
        static BranchDetailsMergeRequestSection TryBuildMergeRequestSection(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            IProgressControls progressControls,
            AsyncMergeRequestLoader mergeRequestLoader,
            MergeRequestWindowLauncher mergeRequestWindowLauncher)
        {
            if (mergeRequestLoader == null ||
                mergeRequestWindowLauncher == null ||
                guiHelpEvents == null ||
                progressControls == null)
                return null;

            return new BranchDetailsMergeRequestSection(
                wkInfo,
                repSpec,
                window,
                guiHelpEvents,
                progressControls,
                mergeRequestWindowLauncher,
                mergeRequestLoader);
        }

        /// <summary>
        /// Centered, wrapped hint text that Clear shows when nothing is selected.
        /// </summary>
        static Panel BuildEmptyStatePanel()
        {
            Panel result = new Panel();

            TextBlock emptyStateText = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SelectABranchLabelToSeeDetails));

            emptyStateText.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.Neutral06);
            emptyStateText.VerticalAlignment = VerticalAlignment.Center;
            emptyStateText.Margin = new Thickness(20);
            emptyStateText.TextAlignment = TextAlignment.Center;
            emptyStateText.TextWrapping = TextWrapping.Wrap;

            result.Children.Add(emptyStateText);

            return result;
        }

        /// <summary>
        /// Maps the two flags to one of four tracking names; for example, expanded with a label
        /// selected gives the browse-repository expand name, and collapsed without a label gives
        /// the diff collapse name.
        /// </summary>
        static string GetEventName(
            bool isExpanderExpanded,
            bool isLabelSelected)
        {
            if (isExpanderExpanded)
                return isLabelSelected ?
                    "embedded browse repository expand" :
                    "embedded diff expand";

            return isLabelSelected ?
                "embedded browse repository collapse" :
                "embedded diff collapse";
        }

        /// <summary>
        /// Owns the wrappers for the expander handlers; they are set in BuildContentPanel and unset
        /// in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Selection flags written by UpdateSelectedObject and reset by Clear; every visibility
        /// decision reads them.
        /// </summary>
        bool mbIsBranchSelected;
        bool mbIsLabelSelected;
        bool mbIsTopLevelBranchSelected;

        /// <summary>
        /// Current repository, replaced by UpdateRepositorySpec and UpdateSelectedObject, and used
        /// for tracking events and for launching diff windows.
        /// </summary>
        RepositorySpec mRepSpec;
        readonly Panel mContentPanel;
        readonly Panel mEmptyStatePanel;
        readonly PropertiesPanel mPropertiesPanel;
        readonly RepObjectAttributesPanel mAttributesPanel;
        /// <summary>
        /// Null when TryBuildMergeRequestSection lacked a dependency; the expander below is null in
        /// the same case.
        /// </summary>
        readonly BranchDetailsMergeRequestSection mMergeRequestSection;
        readonly Expander mMergeRequestSectionExpander;
        readonly DiffModeSelector mDiffModeSelector;
        readonly Control mDiffModeSeparator;
        readonly Expander mDifferencesExpander;
        /// <summary>
        /// Null for the labels variant, so every use is null-checked.
        /// </summary>
        readonly DiffPanel mDiffPanel;
        /// <summary>
        /// Null unless a browse panel was requested.
        /// </summary>
        readonly BrowseRepositoryPanel mBrowsePanel;
        /// <summary>
        /// Null for the labels variant; every call on it goes through the null-conditional
        /// operator.
        /// </summary>
        readonly DiffPanel.IDiffViewerContainer mDiffViewerContainer;
        readonly WorkspaceInfo mWkInfo;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IRefreshView mRefreshView;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
    }
}
