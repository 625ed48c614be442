/*
 * Hosts the branch explorer diagram in an Avalonia panel: a ScrollViewer wraps a virtual canvas,
 * and one ScaleTransform/TranslateTransform pair is shared by the canvas, its scroll wrapper and
 * the zoom object, so every zoom or pan moves the same view. The owner sets the configuration,
 * then the tree and layout, then the colors, and then calls UpdateLayout, which resets the async
 * loaders, fills the canvas and refreshes search and selection. When a loader finishes, it queues
 * a Redraw. Key presses go to the context menu first and then to arrow-style navigation.
 * SaveRelativePosition and RestoreRelativePosition keep the viewport anchored on a changeset
 * across a relayout.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.Common.WebApi;
using Codice.Client.IssueTracker;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Search;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Zoom;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;

using AppUiFramework.Theme;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    /// <summary>
    /// Besides being the visual container, the viewer is the callback target for search navigation,
    /// for shape clicks and double-clicks, and for branch diffs launched from a task tooltip.
    /// </summary>
    internal class BranchExplorerViewer :
        DockPanel,
        BranchExplorerSearch.IBrExNavigate,
        BrExShape.IBrExShapeClickListener,
        LinkedTaskTooltip.ILaunchDiff
    {
        /// <summary>
        /// Null until SetLayout is called; RecalculateLayout later replaces the layout.
        /// </summary>
        internal BrExTree ExplorerTree { get { return mExplorerTree; } }
        internal BrExLayout ExplorerLayout { get { return mExplorerLayout; } }

        internal BranchExplorerViewMenu Menu { get { return mBranchExplorerViewMenu; } }

        internal BrExZoom Zoom { get { return mZoom; } }
        internal BranchExplorerSelection Selection { get { return mSelectionHandler; } }

        internal BranchExplorerSearch Search { get { return mSearchHandler; } }

        internal ScrollViewer ScrollViewer { get { return mScrollViewer; } }

        internal Button ZoomInButton { get { return mZoomInButton; } }
        internal Button ZoomOutButton { get { return mZoomOutButton; } }
        internal Button HomeButton { get { return mHomeButton; } }
        internal Button SettingsButton { get { return mSettingsButton; } }

        internal WorkspaceUIConfiguration WorkspaceUIConfiguration { get { return mConfig; } }

        internal AsyncMergeRequestLoader MergeRequestLoader { get { return mMergeRequestLoader; } }

        /// <summary>
        /// The merge request loader is injected and may be null, while the task, comment and
        /// user-name helpers are created on the first UpdateLayout. BuildComponents runs before the
        /// search handler is built, and SetWorkspaceUIConfiguration also relies on the zoom object
        /// it creates.
        /// </summary>
        internal BranchExplorerViewer(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            RepositorySpec repSpec,
            IIssueTrackerExtension issueTracker,
            BranchExplorerSelection selectionHandler,
            BranchExplorerView branchExplorerView,
            GuiHelpEvents guiHelpEvents,
            AsyncMergeRequestLoader mergeRequestLoader,
            IVirtualCanvasUpdateVisualsListener loadedListener,
            IVirtualCanvasUpdateListener updatedListener)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mRepSpec = repSpec;
            mIssueTracker = issueTracker;
            mSelectionHandler = selectionHandler;
            mBranchExplorerView = branchExplorerView;
            mGuiHelpEvents = guiHelpEvents;
            mMergeRequestLoader = mergeRequestLoader;

            // This subscription is the one that Dispose removes, so both use the same null check.
            if (mMergeRequestLoader != null)
                mMergeRequestLoader.MergeRequestsLoaded += MergeRequestsLoadFinished;

            BuildComponents(loadedListener, updatedListener);

            // The search handler receives a delegate rather than a list, so each search enumerates
            // the virtual shapes that exist at that moment.
            mSearchHandler = new BranchExplorerSearch(this, GetVirtualShapes);
        }

        /// <summary>
        /// Built outside the constructor because it needs many window-level services. Until this
        /// runs, the key handler, the context menu, shape double-clicks and Dispose cannot be used,
        /// because they call the menu without a null check. The merge request launcher is kept for
        /// later UpdateLayout calls.
        /// </summary>
        internal void InitializeBranchExplorerViewMenu(
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            BranchExplorerSelectedObjectResolver selectedObjectResolver,
            IProgressControls progressControls,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            OverlappedView overlappedView,
            Ui.NotifyStatusBar notifyStatusBar)
        {
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;

            mBranchExplorerViewMenu = new BranchExplorerViewMenu(
                restApi, wkInfo, mRepSpec, window, switcher, mergeViewLauncher,
                mBranchExplorerView, this,
                mSelectionHandler, selectedObjectResolver, progressControls,
                mGuiHelpEvents, openedCodeReviewWindows, mergeRequestWindowLauncher,
                pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceModeNotificationUpdater,
                overlappedView, notifyStatusBar);
        }

        public WorkspaceInfo GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        /// <summary>
        /// Forwards the new repository to each helper that already exists; helpers not yet created
        /// are skipped.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            if (mBranchExplorerViewMenu != null)
                mBranchExplorerViewMenu.UpdateRepositorySpec(repSpec);

            if (mUserNameResolver != null)
                mUserNameResolver.UpdateRepositorySpec(repSpec);

            if (mTaskLoader != null)
                mTaskLoader.UpdateRepositorySpec(repSpec);

            if (mCommentResolver != null)
                mCommentResolver.UpdateRepositorySpec(repSpec);

            if (mMergeRequestLoader != null)
                mMergeRequestLoader.UpdateRepositorySpec(repSpec);
        }

        /// <summary>
        /// Must run before SetColorConfig, RecalculateLayout and UpdateLayout, because they read
        /// display options and rules from mConfig without a null check.
        /// </summary>
        internal void SetWorkspaceUIConfiguration(
            WorkspaceUIConfiguration workspaceUIConfiguration)
        {
            mConfig = workspaceUIConfiguration;

            mZoom.SetWorkspaceUIConfiguration(workspaceUIConfiguration);

            mSearchHandler.SetWorkspaceUIConfiguration(workspaceUIConfiguration);
        }

        internal void SetLayout(BrExLayout brExLayout, BrExTree brExTree)
        {
            mExplorerLayout = brExLayout;
            mExplorerTree = brExTree;
        }

        /// <summary>
        /// Each call builds a fresh ColorProvider bound to the current mExplorerTree, so SetLayout
        /// should come first. Rules always apply. User and replication-source colors apply only
        /// when the matching changeset color mode flag is set.
        /// </summary>
        internal void SetColorConfig(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            List<BrExUserColor> usersColorConfig,
            List<BrExReplicationSourceColor> replicationSourcesColorConfig)
        {
            mColorProvider = new ColorProvider(
                repSpec, wkInfo, mExplorerTree);

            UpdateColorProviderRulesConfiguration(mColorProvider, mConfig.Rules);

            UpdateColorProviderUserColorsConfiguration(
                mColorProvider, usersColorConfig, mConfig.DisplayOptions.ChangesetColorMode);

            UpdateColorProviderReplicationSourcesConfiguration(
                mColorProvider, replicationSourcesColorConfig,
                mConfig.DisplayOptions.ChangesetColorMode);
        }

        /// <summary>
        /// Does nothing without a tree. It only replaces mExplorerLayout; the canvas keeps showing
        /// the old shapes until UpdateLayout refills it.
        /// </summary>
        internal void RecalculateLayout(RepositorySpec repSpec)
        {
            if (mExplorerTree == null)
                return;

            mExplorerLayout = PlasticGui.Plastic.API.GetBranchExplorerLayout(
                repSpec, mExplorerTree, mConfig.DisplayOptions);
        }

        /// <summary>
        /// Scrolls to the object that FindDrawInfo picks as home from the changeset and branch
        /// draws. Nothing happens when there is no layout or when that object has no realized
        /// visual.
        /// </summary>
        internal void NavigateToHome(bool animate = true)
        {
            if (mExplorerLayout == null)
                return;

            ObjectDrawInfo objectOnTop = FindDrawInfo.GetHomeDrawInfo(
                mExplorerLayout.ChangesetDraws, mExplorerLayout.BranchDraws);

            if (objectOnTop == null || objectOnTop.Visual == null)
                return;

            NavigateToShape(
                (VirtualShape)objectOnTop.Visual,
                ScrollPosition.Top,
                animate);
        }

        /// <summary>
        /// The reference is chosen only among changeset shapes currently realized on the canvas.
        /// When none qualifies, null is returned and any earlier saved position is left as it was.
        /// </summary>
        internal ChangesetDrawInfo SaveRelativePosition()
        {
            ChangesetDrawInfo referenceChangeset =
                FindReferenceChangeset.FromChangesetShapes(
                    mVirtualCanvas.ContentCanvas.GetChangesetShapes());

            if (referenceChangeset == null)
                return null;

            // Stores the changeset's position relative to the viewport, in unzoomed layout units,
            // so RestoreRelativePosition can put it back on the same screen spot.
            mRelativePositionShape = BuildRelativePositionChangeset(
                referenceChangeset, mZoom);

            return referenceChangeset;
        }

        /// <summary>
        /// One-shot: the finally block clears the saved position whether or not a target is found,
        /// so a second call without a new save does nothing.
        /// </summary>
        internal void RestoreRelativePosition()
        {
            if (mRelativePositionShape == null)
                return;

            try
            {
                // Looks for the same changeset in the new layout, then the nearest one, then the
                // newest, so a changeset removed by the relayout still gives an anchor.
                ChangesetDrawInfo changesetDrawInfoToRestorePosition =
                    GetChangesetDrawToRestorePosition(
                        mRelativePositionShape.DrawInfo, mVirtualCanvas.ContentCanvas.Layout.ChangesetDraws);

                if (changesetDrawInfoToRestorePosition == null)
                    return;

                // Reverses BuildRelativePositionChangeset. With saved relative X 100, new Bounds.X
                // 700 and zoom 2, x = (700 − 100) × 2 = 1200 and Offset.X becomes −1200, so the
                // changeset is drawn at 700 × 2 − 1200 = 200, the same screen spot it had before.
                double x = (changesetDrawInfoToRestorePosition.Bounds.X - mRelativePositionShape.RelativePosition.X) * mZoom.ZoomLevel;
                double y = (changesetDrawInfoToRestorePosition.Bounds.Y - mRelativePositionShape.RelativePosition.Y) * mZoom.ZoomLevel;
                mZoom.Offset = new Point(-x, -y);
            }
            finally
            {
                mRelativePositionShape = null;
            }
        }

        /// <summary>
        /// The loaders are reset before FillVirtualCanvas because the filler receives them. An
        /// existing loader is cleaned and reused, and a missing one is created. Search and
        /// selection are updated last so they see the freshly filled shapes.
        /// </summary>
        internal void UpdateLayout()
        {
            ResetTaskLoader();
            ResetCommentResolver();
            ResetUserNameResolver();

            // When merge requests are disabled, the injected loader is not cleaned but is still
            // passed to the filler.
            if (PlasticGuiConfig.Get().Configuration.MergeRequestEnabled)
                ResetMergeRequestLoader();

            VirtualCanvasFiller.FillVirtualCanvas(
                mWkInfo, mRepSpec, mVirtualCanvas,
                mExplorerLayout, mConfig,
                mColorProvider, mTaskLoader, mCommentResolver,
                mUserNameResolver, mMergeRequestLoader,
                mMergeRequestWindowLauncher);

            // The delegate is read again by the updater, so it works on the new virtual children
            // rather than the ones present before the fill.
            SearchAndSelectionUpdater.Update(
                mSearchHandler, mSelectionHandler,
                new Func<IEnumerable>(GetVirtualShapes));
        }

        /// <summary>
        /// Returns quietly for a null target or one whose shape is not realized (Visual is null).
        /// Otherwise it selects the shape and scrolls to it.
        /// </summary>
        internal void SelectObject(ObjectDrawInfo targetObject, ScrollPosition scrollPosition = ScrollPosition.Top)
        {
            if (targetObject == null)
                return;

            VirtualShape shape = (VirtualShape)targetObject.Visual;

            if (shape == null)
                return;

            NavigateToShape(shape, scrollPosition);
        }

        internal void FocusCanvas()
        {
            mScrollViewer.Focus();
        }

        internal void Redraw()
        {
            mVirtualCanvas.Redraw();
        }

        /// <summary>
        /// The list takes effect only while the ByUser color mode flag is set; otherwise an empty
        /// list is applied. The canvas is redrawn either way.
        /// </summary>
        internal void OnUserColorsChanged(List<BrExUserColor> usersColorConfig)
        {
            UpdateColorProviderUserColorsConfiguration(
                mColorProvider, usersColorConfig, mConfig.DisplayOptions.ChangesetColorMode);
            Redraw();
        }

        /// <summary>
        /// Same as OnUserColorsChanged, but gated on the ByReplicationSource flag.
        /// </summary>
        internal void OnReplicationSourceColorsChanged(
            List<BrExReplicationSourceColor> replicationSourceColorConfig)
        {
            UpdateColorProviderReplicationSourcesConfiguration(
                mColorProvider, replicationSourceColorConfig,
                mConfig.DisplayOptions.ChangesetColorMode);
            Redraw();
        }

        /// <summary>
        /// Unhooks the handlers registered in BuildComponents and CreateHomeZoomPanel through the
        /// same catcher, disposes the canvas, zoom, pan and menu, unsubscribes from every loader
        /// that exists, and stops the status timer if it is running.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.RemoveHandler(
                mScrollViewer, ScrollViewer.ContextRequestedEvent, ScrollViewer_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mScrollViewer, ScrollViewer_KeyDown);
            mEventExceptionsCatcher.UnsetClickEvent(
                mSettingsButton, SettingsButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mHomeButton, HomeButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mZoomOutButton, ZoomOutButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mZoomInButton, ZoomInButton_Click);

            mExplorerLayout = null;

            mVirtualCanvas.Dispose();
            mZoom.Dispose();
            mPan.Dispose();

            mBranchExplorerViewMenu.Dispose();

            if (mTaskLoader != null)
                mTaskLoader.TasksLoaded -= TaskLoadFinished;

            if (mCommentResolver != null)
                mCommentResolver.ChangesetCommentsResolved -= ChangesetCommentsResolved;

            if (mUserNameResolver != null)
                mUserNameResolver.UserNamesResolved -= UserNamesResolved;

            if (mMergeRequestLoader != null)
                mMergeRequestLoader.MergeRequestsLoaded -= MergeRequestsLoadFinished;

            StopTimer();
        }

        /// <summary>
        /// Search results are always scrolled so the shape sits at the top.
        /// </summary>
        void BranchExplorerSearch.IBrExNavigate.NavigateToShape(IVirtualShape shape, bool animate)
        {
            NavigateToShape((VirtualShape)shape, ScrollPosition.Top, animate);
        }

        /// <summary>
        /// The click listener only changes the selection; scrolling happens only through
        /// NavigateToShape.
        /// </summary>
        void BrExShape.IBrExShapeClickListener.OnShapeClicked(VirtualShape shape, bool isMultiSelection)
        {
            mSelectionHandler.SelectShape(shape, isMultiSelection);
        }

        /// <summary>
        /// A double-click runs the menu's default action on whatever the selection handler holds.
        /// </summary>
        void BrExShape.IBrExShapeClickListener.OnShapeDoubleClicked()
        {
            mBranchExplorerViewMenu.ExecuteDefaultAction();
        }

        /// <summary>
        /// The workspace view fills several roles in the diff call, and its pending, incoming and
        /// shelved change updaters are passed as well.
        /// </summary>
        void LinkedTaskTooltip.ILaunchDiff.LaunchBranchDiff(BranchInfo branchInfo)
        {
            DiffWindow.LaunchBranchDiffs(
                mWkInfo, mRepSpec,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                branchInfo);
        }

        /// <summary>
        /// A context menu opens only when the event comes from a BrExShape that reports having one.
        /// The point is measured relative to the sender, the scroll viewer, where the popup is
        /// anchored.
        /// </summary>
        void ScrollViewer_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            BrExShape shape = e.Source as BrExShape;

            if (shape == null)
                return;

            if (!shape.HasContextMenu())
                return;

            Control control = (Control)sender;

            e.TryGetPosition(control, out Point point);
            mBranchExplorerViewMenu.Popup(control, point);
        }

        /// <summary>
        /// Menu shortcuts take priority. Only keys the menu does not handle are tried as
        /// navigation, and the key is marked handled only when one of the two consumes it.
        /// </summary>
        void ScrollViewer_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (mBranchExplorerViewMenu.ProcessKeyEvent(keyEvent))
            {
                keyEvent.Handled = true;
                return;
            }

            keyEvent.Handled = ProcessNavigationKeyEvent(keyEvent);
        }

        void SettingsButton_Click(object sender, EventArgs e)
        {
            BranchExplorerOptionsWindow.ShowAsync(
                this,
                mBranchExplorerView, mGuiHelpEvents,
                mConfig, mWindow);
        }

        void HomeButton_Click(object sender, EventArgs e)
        {
            NavigateToHome();
        }

        void ZoomOutButton_Click(object sender, EventArgs e)
        {
            mZoom.ZoomOut();
        }

        void ZoomInButton_Click(object sender, EventArgs e)
        {
            mZoom.ZoomIn();
        }

        /// <summary>
        /// Selecting here replaces any multi-selection. ScrollPosition.Center centers the shape;
        /// any other value only scrolls enough to bring it into view.
        /// </summary>
        void NavigateToShape(
            VirtualShape shape,
            ScrollPosition scrollPosition = ScrollPosition.Top,
            bool animate = true)
        {
            mSelectionHandler.SelectShape(shape, false);

            if (scrollPosition == ScrollPosition.Center)
            {
                mZoom.ScrollToCenter(shape.BoundsForNavigation, animate);
            }
            else mZoom.ScrollIntoView(shape.BoundsForNavigation, animate);
        }

        /// <summary>
        /// Returns false only for keys that are not navigation keys, so they can bubble on. A
        /// navigation key is consumed even when there is no single selected object or no target is
        /// found.
        /// </summary>
        bool ProcessNavigationKeyEvent(KeyEventArgs keyEvent)
        {
            KeyboardActions.NavigationAction action =
                KeyboardActions.GetNavigationAction(keyEvent);

            if (action == KeyboardActions.NavigationAction.None)
                return false;

            ObjectDrawInfo objectDrawInfo = mSelectionHandler.GetSingleSelectedObject();

            if (objectDrawInfo == null)
                return true;

            ObjectDrawInfo objectDrawInfoToSelect = null;

            switch (action)
            {
                case KeyboardActions.NavigationAction.MoveUp:
                    objectDrawInfoToSelect = FindDrawInfo.GetObjectOnTop(
                        objectDrawInfo, mExplorerLayout);
                    break;

                case KeyboardActions.NavigationAction.MoveDown:
                    objectDrawInfoToSelect = FindDrawInfo.GetObjectOnBottom(
                        objectDrawInfo, mExplorerLayout);
                    break;

                case KeyboardActions.NavigationAction.MoveRight:
                    // Shift changes how the object to the right is chosen.
                    objectDrawInfoToSelect = FindDrawInfo.GetObjectOnRight(
                        objectDrawInfo, mExplorerLayout,
                        KeyboardEvents.IsShiftPressed(keyEvent));
                    break;

                case KeyboardActions.NavigationAction.MoveLeft:
                    // Moving left also considers Shift and Alt and whether only relevant
                    // changesets are shown, because the left neighbor can differ when changesets
                    // are hidden.
                    objectDrawInfoToSelect = FindDrawInfo.GetObjectOnLeft(
                        objectDrawInfo, mExplorerLayout,
                        KeyboardEvents.IsShiftPressed(keyEvent),
                        KeyboardEvents.IsAltPressed(keyEvent),
                        mConfig.DisplayOptions.DisplayOnlyRelevantChangesets);
                    break;

                case KeyboardActions.NavigationAction.Escape:
                    objectDrawInfoToSelect = FindDrawInfo.GetAlternativeObject(
                        objectDrawInfo, mExplorerLayout);
                    break;

                // Home and End work from the selected object alone, jumping to its initial or end
                // changeset without the layout.
                case KeyboardActions.NavigationAction.Home:
                    objectDrawInfoToSelect = FindDrawInfo.GetInitialChangeset(
                        objectDrawInfo);
                    break;

                case KeyboardActions.NavigationAction.End:
                    objectDrawInfoToSelect = FindDrawInfo.GetEndChangeset(
                        objectDrawInfo);
                    break;
            }

            // A null target leaves the selection unchanged.
            if (objectDrawInfoToSelect != null)
            {
                SelectObject(objectDrawInfoToSelect);
            }

            return true;
        }

        /// <summary>
        /// Reuses and cleans an existing loader. Otherwise one is created only when an issue
        /// tracker exists, so mTaskLoader stays null without one, and the filler and
        /// UpdateRepositorySpec must accept that.
        /// </summary>
        void ResetTaskLoader()
        {
            if (mTaskLoader != null)
            {
                mTaskLoader.Clean();
                return;
            }

            if (mIssueTracker == null)
                return;

            mTaskLoader = new AsyncTaskLoader(mRepSpec,
                RequestTaskInfo, mIssueTracker.GetWorkingMode());

            mTaskLoader.TasksLoaded += TaskLoadFinished;
        }

        /// <summary>
        /// Created on the first reset and only cleaned afterwards, so the event subscription is
        /// made once.
        /// </summary>
        void ResetCommentResolver()
        {
            if (mCommentResolver != null)
            {
                mCommentResolver.Clean();
                return;
            }

            mCommentResolver = new AsyncChangesetCommentResolver(mRepSpec);

            mCommentResolver.ChangesetCommentsResolved +=
                ChangesetCommentsResolved;
        }

        void ResetUserNameResolver()
        {
            if (mUserNameResolver != null)
            {
                mUserNameResolver.Clean();
                return;
            }

            mUserNameResolver = new AsyncUserNameResolver(mRepSpec);

            mUserNameResolver.UserNamesResolved += UserNamesResolved;
        }

        /// <summary>
        /// This loader is never created here; it can only come from the constructor.
        /// </summary>
        void ResetMergeRequestLoader()
        {
            if (mMergeRequestLoader != null)
                mMergeRequestLoader.Clean();
        }

        /// <summary>
        /// Called back by the task loader with the visible branch names. It returns null unless a
        /// configuration exists, task info display is on, a tracker exists and it runs in Extended
        /// mode; these are read at each call, so option changes affect the next load.
        /// </summary>
        Dictionary<string, PlasticTask> RequestTaskInfo(List<string> visibleBranches)
        {
            if (mConfig == null ||
                !mConfig.DisplayOptions.DisplayTaskInfoOnBranches ||
                mIssueTracker == null)
            {
                return null;
            }

            if (mIssueTracker.GetWorkingMode() != ExtensionWorkingMode.Extended)
                return null;

            return mIssueTracker.Extension.GetTasksForBranches(visibleBranches);
        }

        /// <summary>
        /// All four completion handlers queue Redraw through PlasticDispatcher instead of calling
        /// it directly.
        /// </summary>
        void TaskLoadFinished()
        {
            PlasticDispatcher.InvokeAsync(Redraw);
        }

        void ChangesetCommentsResolved()
        {
            PlasticDispatcher.InvokeAsync(Redraw);
        }

        void UserNamesResolved()
        {
            PlasticDispatcher.InvokeAsync(Redraw);
        }

        void MergeRequestsLoadFinished()
        {
            PlasticDispatcher.InvokeAsync(Redraw);
        }

        /// <summary>
        /// Shows how many shapes the content canvas has realized; the text block is the one
        /// CreateStatusPanel builds.
        /// </summary>
        void UpdateStatus(object sender, EventArgs e)
        {
            List<BrExShape> visualChangesets = mVirtualCanvas.ContentCanvas.GetShapes();
            mStatusTextBlock.Text = string.Format("Realized {0} visual shapes", visualChangesets.Count);
        }

        /// <summary>
        /// Returns at once when no timer exists, so Dispose can always call it. It unsubscribes the
        /// Tick handler before dropping the reference.
        /// </summary>
        void StopTimer()
        {
            if (mTimer == null)
                return;

            mTimer.Stop();
            mTimer.Tick -= UpdateStatus;
            mTimer = null;
        }

        /// <summary>
        /// Pairs with StopTimer, which undoes the subscription.
        /// </summary>
        void StartTimer()
        {
            mTimer = new PlasticDispatcherTimer(250);
            mTimer.Tick += UpdateStatus;
            mTimer.Start();
        }

        /// <summary>
        /// The tag of a saved changeset draw is cast to BrExChangeset to read its Id, so that draw
        /// must carry a changeset tag.
        /// </summary>
        static ChangesetDrawInfo GetChangesetDrawToRestorePosition(
            ChangesetDrawInfo relativePositionShape,
            List<ChangesetDrawInfo> changesetDraws)
        {
            ChangesetDrawInfo result = FindDrawInfo.GetChangeset(
                changesetDraws, ((BrExChangeset)relativePositionShape.Tag).Id);

            if (result != null)
                return result;

            result = FindDrawInfo.GetNearestChangeset(relativePositionShape, changesetDraws);

            if (result != null)
                return result;

            return FindDrawInfo.GetNewestChangeset(changesetDraws);
        }

        static RelativePositionChangeset BuildRelativePositionChangeset(
            ChangesetDrawInfo drawInfo, BrExZoom zoom)
        {
            // The division happens before the addition. With Bounds.X 500, Offset.X −800 and zoom
            // 2, x = 500 + (−800 / 2) = 100, the changeset's distance from the viewport's left
            // edge in layout units: on screen it sits at 500 × 2 − 800 = 200 = 100 × 2.
            double x = drawInfo.Bounds.X + zoom.Offset.X / zoom.ZoomLevel;
            double y = drawInfo.Bounds.Y + zoom.Offset.Y / zoom.ZoomLevel;

            return new RelativePositionChangeset(drawInfo, new Point(x, y));
        }

        static void UpdateColorProviderRulesConfiguration(
            ColorProvider colorProvider, List<Rule> rules)
        {
            colorProvider.SetRulesConfiguration(rules);
        }

        /// <summary>
        /// The scale and translate transforms are created once and handed to the canvas, its scroll
        /// wrapper and the zoom object, so all of them share one transform. The zoom needs the
        /// canvas's content canvas, the pan needs the zoom, and SetBrExZoom is called only once the
        /// zoom exists.
        /// </summary>
        void BuildComponents(
            IVirtualCanvasUpdateVisualsListener loadedListener,
            IVirtualCanvasUpdateListener updatedListener)
        {
            // Keeps the scaled and translated canvas from drawing outside the viewer's area.
            ClipToBounds = true;

            mScrollViewer = new ScrollViewer();
            mScrollViewer.Focusable = true;
            mScrollViewer.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Visible;
            mScrollViewer.HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Visible;

            // Handlers go through the exceptions catcher, and Dispose removes them through the
            // same instance.
            mEventExceptionsCatcher.AddHandler(
                mScrollViewer, ScrollViewer.ContextRequestedEvent,
                ScrollViewer_ContextRequested);
            mEventExceptionsCatcher.SetKeyDownEvent(
                mScrollViewer, ScrollViewer_KeyDown);

            ScaleTransform scale = new ScaleTransform();
            TranslateTransform translate = new TranslateTransform();

            mVirtualCanvas = new VirtualCanvas(scale, translate, loadedListener, updatedListener);
            mVirtualCanvas.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.CanvasBackground);
            VirtualCanvasScroll virtualCanvasScroll = new VirtualCanvasScroll(scale, translate, mVirtualCanvas);

            mZoom = new BrExZoom(mWkInfo, mScrollViewer, scale, translate, mVirtualCanvas.ContentCanvas);
            mPan = new BrExPan(mVirtualCanvas, mZoom);

            virtualCanvasScroll.SetBrExZoom(mZoom);

            mScrollViewer.Content = virtualCanvasScroll;

            Panel canvasPanel = new Panel();
            canvasPanel.Children.Add(mScrollViewer);

            // The scroll viewer sits in its own panel so the home and zoom controls can be
            // overlaid on it.
            Children.Add(Panels.CreatePanelWithZoomControls(canvasPanel, CreateHomeZoomPanel()));
        }

        /// <summary>
        /// HasFlag treats the mode as a set of flags. Without ByUser, the shared empty list is
        /// applied, so user colors do not affect the drawing while that mode is off.
        /// </summary>
        static void UpdateColorProviderUserColorsConfiguration(
            ColorProvider colorProvider,
            List<BrExUserColor> usersColorConfig,
            ChangesetColorMode changesetColorMode)
        {
            List<BrExUserColor> userColorsToUse = changesetColorMode.HasFlag(ChangesetColorMode.ByUser) ?
                usersColorConfig : mEmptyUserColors;
            colorProvider.SetUserColorsConfiguration(userColorsToUse);
        }

        static void UpdateColorProviderReplicationSourcesConfiguration(
            ColorProvider colorProvider,
            List<BrExReplicationSourceColor> replicationSourcesColorConfig,
            ChangesetColorMode changesetColorMode)
        {
            List<BrExReplicationSourceColor> replicationColorsToUse = changesetColorMode.HasFlag(ChangesetColorMode.ByReplicationSource) ?
                replicationSourcesColorConfig : mEmptyReplicationSourceColors;
            colorProvider.SetReplicationSourceColorsConfiguration(replicationColorsToUse);
        }

        /// <summary>
        /// Builds the status strip and the text block that UpdateStatus writes into.
        /// </summary>
        Panel CreateStatusPanel()
        {
            StackPanel panel = new StackPanel();
            panel.Background = Brushes.DarkOrange;
            panel.Orientation = Orientation.Horizontal;

            mStatusTextBlock = new TextBlock();
            mStatusTextBlock.Margin = new Thickness(5.0, 3.0);
            mStatusTextBlock.Foreground = Brushes.White;
            mStatusTextBlock.FontSize = 12.0;
            mStatusTextBlock.Text = "Ready";

            panel.Children.Add(mStatusTextBlock);

            return panel;
        }

        /// <summary>
        /// Places the controls at the bottom-right corner. Settings sits to the left of a vertical
        /// stack holding Home above the grouped zoom-in and zoom-out buttons.
        /// </summary>
        Panel CreateHomeZoomPanel()
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.VerticalAlignment = VerticalAlignment.Bottom;
            stackPanel.HorizontalAlignment = HorizontalAlignment.Right;
            stackPanel.Margin = new Thickness(0, 0, 25, 45);

            mSettingsButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.BrExSettings),
                PlasticLocalization.GetString(PlasticLocalization.Name.Settings),18);
            SetCanvasButtonStyle(mSettingsButton);
            mSettingsButton.Padding = new Thickness(7, 6);
            mSettingsButton.Margin = new Thickness(0, 0, 4, 0);
            mSettingsButton.VerticalAlignment = VerticalAlignment.Bottom;
            // Click handlers are set through the catcher so Dispose can unset each one.
            mEventExceptionsCatcher.SetClickEvent(mSettingsButton, SettingsButton_Click);

            mHomeButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.BrExHome),
                PlasticLocalization.GetString(PlasticLocalization.Name.Home), 18);
            SetCanvasButtonStyle(mHomeButton);
            mHomeButton.Padding = new Thickness(7, 6);
            mHomeButton.Margin = new Thickness(0, 0, 0, 4);
            mEventExceptionsCatcher.SetClickEvent(mHomeButton, HomeButton_Click);

            mZoomInButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.BrExZoomIn),
                PlasticLocalization.GetString(PlasticLocalization.Name.BrExZoomIn), 18);
            SetCanvasButtonStyle(mZoomInButton);
            mZoomInButton.Padding = new Thickness(7, 6);
            mEventExceptionsCatcher.SetClickEvent(mZoomInButton, ZoomInButton_Click);

            mZoomOutButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.BrExZoomOut),
                PlasticLocalization.GetString(PlasticLocalization.Name.BrExZoomOut), 18);
            SetCanvasButtonStyle(mZoomOutButton);
            mZoomOutButton.Padding = new Thickness(7, 6);
            mEventExceptionsCatcher.SetClickEvent(mZoomOutButton, ZoomOutButton_Click);

            StackPanel zoomStackPanel = new StackPanel();
            zoomStackPanel.Children.Add(mHomeButton);
            zoomStackPanel.Children.Add(
                GroupedButtonPanel.CreateGroupedButtonPanel(
                     new List<Button>() { mZoomInButton, mZoomOutButton },
                    Orientation.Vertical));

            stackPanel.Children.Add(mSettingsButton);
            stackPanel.Children.Add(zoomStackPanel);
            return stackPanel;
        }

        /// <summary>
        /// Gives the overlay buttons the canvas background and a separator-colored border so they
        /// blend with the diagram.
        /// </summary>
        static void SetCanvasButtonStyle(Button button)
        {
            button.BorderThickness = new Thickness(1);
            button.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorBorder);
            button.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.CanvasBackground);
        }

        /// <summary>
        /// Returns the canvas's live collection of virtual children; callers see later fills, not a
        /// copy.
        /// </summary>
        IEnumerable GetVirtualShapes()
        {
            return mVirtualCanvas.VirtualChildren;
        }

        /// <summary>
        /// Pairs the saved changeset draw with its offset from the viewport origin in unzoomed
        /// layout units.
        /// </summary>
        class RelativePositionChangeset
        {
            internal ChangesetDrawInfo DrawInfo { get; private set; }
            internal Point RelativePosition { get; private set; }

            internal RelativePositionChangeset(
                ChangesetDrawInfo drawInfo, Point relativePosition)
            {
                DrawInfo = drawInfo;
                RelativePosition = relativePosition;
            }
        }

        /// <summary>
        /// A single instance is shared by every viewer and stands for "no colors" when a color mode
        /// flag is off.
        /// </summary>
        static readonly List<BrExUserColor> mEmptyUserColors = new List<BrExUserColor>();
        static readonly List<BrExReplicationSourceColor> mEmptyReplicationSourceColors =
            new List<BrExReplicationSourceColor>();

        PlasticGui.WorkspaceWindow.MergeRequest.AsyncMergeRequestLoader mMergeRequestLoader;
        MergeRequestWindowLauncher mMergeRequestWindowLauncher;

        BranchExplorerSearch mSearchHandler;
        BranchExplorerSelection mSelectionHandler;

        /// <summary>
        /// Set by SaveRelativePosition, then read and cleared by RestoreRelativePosition.
        /// </summary>
        RelativePositionChangeset mRelativePositionShape;

        BranchExplorerView mBranchExplorerView;

        GuiHelpEvents mGuiHelpEvents;

        IIssueTrackerExtension mIssueTracker;
        RepositorySpec mRepSpec;
        WorkspaceInfo mWkInfo;

        PlasticWindow mWindow;

        /// <summary>
        /// These helpers are null until the first UpdateLayout; the task loader stays null when
        /// there is no issue tracker.
        /// </summary>
        AsyncUserNameResolver mUserNameResolver;
        AsyncTaskLoader mTaskLoader;
        AsyncChangesetCommentResolver mCommentResolver;

        PlasticDispatcherTimer mTimer;

        BrExTree mExplorerTree;
        BrExLayout mExplorerLayout;

        WorkspaceUIConfiguration mConfig;
        ColorProvider mColorProvider;

        /// <summary>
        /// Created with the field so BuildComponents can register handlers during construction.
        /// </summary>
        EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        ScrollViewer mScrollViewer;
        VirtualCanvas mVirtualCanvas;

        BranchExplorerViewMenu mBranchExplorerViewMenu;

        BrExZoom mZoom;
        BrExPan mPan;

        TextBlock mStatusTextBlock;
        Button mSettingsButton;
        Button mHomeButton;
        Button mZoomOutButton;
        Button mZoomInButton;
    }
}
