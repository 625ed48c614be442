/*
 * Hosts the branch explorer as an Avalonia view: a toolbar with refresh, filters, a details
 * toggle, search and help, above a canvas that shares space with an empty-state panel, an embedded
 * diff area and a details side view. A full load goes through RefreshAndSelect, whose work
 * delegate fetches the layout, tree, users and colours through Plastic.API and whose completion
 * delegate pushes them into the viewer, filters panel and help. mIsUpdating guards against
 * re-entry, disables main-menu actions and defers search while a load runs. Filter-only changes
 * take the lighter RecalculateLayout path. After the canvas redraws, OnVisualsUpdated decides
 * whether to show a requested object, apply a deferred search, go home or restore the previous
 * scroll position.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Threading;

using log4net;

using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using PlasticGui.Help.Actions;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    /// <summary>
    /// Serves both the normal workspace explorer and a merge-explanation mode. The mode switches
    /// once UpdateExplainMergeData sets mExplainMergeData, which turns off filter editing and
    /// repository-change checks.
    /// </summary>
    internal class BranchExplorerView : OverlappedView,
        IRefreshableView,
        IFocusableView,
        FiltersPanel.IFilterableView,
        IQueryRefreshableView,
        IWorkingObjectRefreshableView,
        IFocusedObjectObserver,
        IHelpView,
        MainMenu.IMainMenuActions,
        IVirtualCanvasUpdateVisualsListener,
        IVirtualCanvasUpdateListener,
        BrExSearchField.IBranchExplorerView,
        PlasticGui.WorkspaceWindow.BranchExplorer.ShowObjectInBranchExplorer.IView,
        System.IDisposable
    {
        /// <summary>
        /// True from the start of RefreshAndSelect until its completion delegate ends, so callers
        /// can tell a full reload is in flight.
        /// </summary>
        internal bool IsLoading { get { return mIsUpdating; } }

        internal BranchExplorerViewer BranchExplorerViewer { get { return mBranchExplorerViewer; } }
        internal BrExSearchField SearchField { get { return mSearchField; } }
        internal DetailsView DetailsView { get { return mDetailsView; } }

        internal ToggleButton DetailsToggleButton { get { return mDetailsToggleButton; } }
        internal EmbeddedDiffViewer EmbeddedDiffViewer { get { return mEmbeddedDiffViewer; } }

        internal IProgressControls ProgressControls { get { return mProgressControls; } }
        internal GuiHelp GuiHelp { get { return mGuiHelp; } }

        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }

        internal BranchExplorerView(
            IPlasticWebRestApi restApi,
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            AsyncMergeRequestLoader mergeRequestLoader,
            NotifyStatusBar notifyStatusBar,
            bool forMergeExplanation)
        {
            // Assigned before InitializeView because the field is readonly and must be set in the
            // constructor; the view's interface members read it during later refreshes.
            mShowObjectInBranchExplorer = new ShowObjectInBranchExplorer(this);

            InitializeView(
                restApi,
                repSpec,
                wkInfo,
                window,
                switcher,
                mergeViewLauncher,
                guiHelpEvents,
                openedCodeReviewWindows,
                mergeRequestWindowLauncher,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                mergeRequestLoader,
                notifyStatusBar,
                forMergeExplanation);

            // A merge-explanation view has no data to load yet; it loads when
            // UpdateExplainMergeData supplies the explanation and calls Refresh.
            if (!forMergeExplanation)
                Refresh();
        }

        /// <summary>
        /// Maps each main-menu command onto the viewer's context menu or a refresh; any action not
        /// listed here is ignored.
        /// </summary>
        void MainMenu.IMainMenuActions.PerformAction(MainMenuAction action)
        {
            switch (action)
            {
                case MainMenuAction.MERGE:
                    MergeAction();
                    break;
                    
                case MainMenuAction.CREATEBRANCH:
                    CreateBranchAction();
                    break;
                    
                case MainMenuAction.SWITCH:
                    SwitchToAction();
                    break;
                    
                case MainMenuAction.CREATELABEL:
                    CreateLabelAction();
                    break;
                    
                case MainMenuAction.REFRESH:
                    RefreshAction();
                    break;
            }
        }

        /// <summary>
        /// Runs after the canvas has redrawn, and handles only the first matching case. A pending
        /// "show object" request wins, then a search typed during a reload, then the first-load
        /// jump to home. Otherwise the scroll position saved before the reload is restored.
        /// </summary>
        void IVirtualCanvasUpdateVisualsListener.OnVisualsUpdated()
        {
            try
            {
                if (mShowObjectInBranchExplorer.ShowPending())
                    return;

                if (mIsPendingToApplySearch)
                {
                    ApplySearch();
                    return;
                }

                if (mIsFirstLoad)
                {
                    mBranchExplorerViewer.NavigateToHome(false);
                    return;
                }

                // Pairs with the SaveRelativePosition calls made in RefreshAndSelect and
                // RecalculateLayout before the layout changed.
                mBranchExplorerViewer.RestoreRelativePosition();
            }
            finally
            {
                // Cleared in finally so it also resets when an earlier branch returned. For
                // example, if the first load also had an object to show, the home navigation is
                // skipped and never happens later.
                mIsFirstLoad = false;
            }
        }

        void IVirtualCanvasUpdateListener.OnDelayedCanvasUpdate()
        {
        }

        void BrExSearchField.IBranchExplorerView.DelayedSearchTextChanged()
        {
            // Searching a tree that is being replaced would give stale results, so the search is
            // flagged and OnVisualsUpdated applies it once the new layout is drawn.
            if (mIsUpdating)
            {
                mIsPendingToApplySearch = true;
                return;
            }

            ApplySearch();
        }

        void MergeAction()
        {
            mBranchExplorerViewer.Menu.Merge();
        }

        /// <summary>
        /// If the search text changed since the last search, the new search runs and focuses its
        /// first result instead of moving to the next match of the old one.
        /// </summary>
        void BrExSearchField.IBranchExplorerView.FocusNextSearchResult()
        {
            if (mIsUpdating)
                return;

            if (ApplyNewSearchIfChanged())
                return;

            mBranchExplorerViewer.Search.FocusNextSearchResult();
            UpdateSearchCounter();
        }

        void BrExSearchField.IBranchExplorerView.FocusPreviousSearchResult()
        {
            if (mIsUpdating)
                return;

            if (ApplyNewSearchIfChanged())
                return;

            mBranchExplorerViewer.Search.FocusPreviousSearchResult();
            UpdateSearchCounter();
        }

        void CreateBranchAction()
        {
            mBranchExplorerViewer.Menu.CreateBranch();
        }

        void CreateLabelAction()
        {
            mBranchExplorerViewer.Menu.CreateLabel();
        }

        void SwitchToAction()
        {
            mBranchExplorerViewer.Menu.SwitchTo();
        }

        void RefreshAction()
        {
            Refresh();
        }

        /// <summary>
        /// Every action is unavailable during a reload. Merge, create branch and switch need
        /// exactly one selected object, so two selected branches disable them. A failure while
        /// reading the selection is logged and reported as unavailable rather than thrown to the
        /// menu.
        /// </summary>
        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            if (mIsUpdating)
                return false;

            try
            {
                switch (action)
                {
                    case PlasticGui.MainMenuAction.MERGE:
                    case PlasticGui.MainMenuAction.CREATEBRANCH:
                    case PlasticGui.MainMenuAction.SWITCH:
                        return mBranchExplorerViewer.Selection.GetSelectedObjectsCount() == 1;

                    case PlasticGui.MainMenuAction.CREATELABEL:
                    case PlasticGui.MainMenuAction.REFRESH:
                        return true;

                    default:
                        return false;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// The details view is refreshed even when RefreshAndSelect returns early because a reload
        /// is already running.
        /// </summary>
        public void Refresh()
        {
            RefreshAndSelect(null);

            mDetailsView.Refresh();
        }

        void IFocusableView.Focus()
        {
            mBranchExplorerViewer.ScrollViewer.FocusAsync();
        }

        /// <summary>
        /// With bRefreshView true the data is fetched again. Otherwise only the filter panel is
        /// reloaded from the configuration and the existing data is laid out again.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            if (bRefreshView)
            {
                RefreshAndSelect(null);
                return;
            }

            mFiltersPanel.LoadConfiguration();
            RecalculateLayout();
        }

        /// <summary>
        /// Any date-filter change needs a full reload, whatever the old and new values are, and the
        /// method reports that it handled the change.
        /// </summary>
        bool FiltersPanel.IFilterableView.ApplyDateFilter(
            DateFilter oldFilter,
            DateFilter newFilter)
        {
            RefreshAndSelect(null);
            return true;
        }

        /// <summary>
        /// Re-lays out the current data under the current configuration without setting
        /// mIsUpdating, so it does not block menu actions or defer searches.
        /// </summary>
        public void RecalculateLayout()
        {
            ((ProgressControlsForViews)mProgressControls).ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.RecalculateLayout),
                System.TimeSpan.FromMilliseconds(1000));

            // Saved before the layout changes so OnVisualsUpdated can put the user back at the
            // same relative spot.
            mBranchExplorerViewer.SaveRelativePosition();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            // The first delegate does the work. The second runs when it ends and finds any thrown
            // exception in waiter.Exception.
            waiter.Execute(
                delegate
                {
                    mBranchExplorerViewer.RecalculateLayout(mRepSpec);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        // Drops any queued "show object" request, because the layout it would
                        // search was not rebuilt.
                        mShowObjectInBranchExplorer.CancelPendingShow();
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mBranchExplorerViewer.UpdateLayout();
                    // Search hits refer to draw objects of the old layout, so they are recomputed
                    // against the new one before the counter is updated.
                    RefreshSearchResultsIfNeeded();
                    UpdateEmptyStateVisibility();
                });
        }

        public void RefreshAndSelect(RepObjectInfo objectToSelect)
        {
            // Re-entry guard: a refresh requested during a reload is dropped, including its
            // objectToSelect.
            if (mIsUpdating)
                return;

            mIsUpdating = true;

            // Only queued here. The object is looked up after the new layout is drawn, in
            // OnVisualsUpdated through ShowPending.
            if (objectToSelect != null)
                mShowObjectInBranchExplorer.Show(objectToSelect);

            // The start time is taken before the work delegate runs, so the elapsed time covers
            // fetching and layout; the help panel receives it.
            int startTickCount = System.Environment.TickCount;

            // Runs before the fetch so the layout is requested from the repository the workspace
            // now points at.
            CheckRepositorySpecChanged();

            if (mIncomingChangesUpdater != null)
                mIncomingChangesUpdater.Update(System.DateTime.Now);

            if (mShelvedChangesUpdater != null)
                mShelvedChangesUpdater.Update(System.DateTime.Now);

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshingBranchExplorer));

            mBranchExplorerViewer.SaveRelativePosition();

            // These locals are captured by both delegates and carry the results from the work
            // delegate to the completion delegate.
            List<ResolvedUser> availableUsers = new List<ResolvedUser>();
            List<BrExUserColor> usersColorsConfig = null;
            List<RepositorySpec> availableReplicationSources = null;
            List<BrExReplicationSourceColor> configColors = null;

            BrExLayout brExLayout = null;
            BrExTree brExTree = null;
            WorkingObjectInfo workingObjectInfo = null;
            bool bInitializeConfig = false;
            ResolvedUser currentUser = null;
            CmClientException hiddenBranchesNotSupportedException = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // The configuration is loaded lazily on the first refresh and shared with the
                    // viewer and filters panel. bInitializeConfig then lets the zoom level be
                    // initialised only once.
                    if (mConfig == null)
                    {
                        mConfig = WorkspaceUIConfiguration.Get(mWkInfo);
                        mBranchExplorerViewer.SetWorkspaceUIConfiguration(mConfig);
                        mFiltersPanel.SetWorkspaceUIConfiguration(mConfig);
                        bInitializeConfig = true;
                    }

                    workingObjectInfo = CalculateWorkingObjectInfo(mWkInfo);

                    // Must run before CalculateLayout so a "current branch" filter already targets
                    // the new working branch when the layout is requested.
                    UpdateWorkingBranchInBranchFilter(workingObjectInfo);

                    try
                    {
                        brExLayout = CalculateLayout(
                            mWkInfo, mRepSpec, mExplainMergeData,
                            mConfig, workingObjectInfo, out brExTree);
                    }
                    catch (CmClientException ex) when (ex.KeyMessage ==
                            "SHOW_HIDDEN_BRANCHES_NOT_SUPPORTED")
                    {
                        hiddenBranchesNotSupportedException = ex;

                        // Hidden branches are switched off and persisted so the retry and later
                        // refreshes do not fail the same way. A failure of the retry itself
                        // propagates as usual.
                        mConfig.DisplayOptions.ShowHiddenBranches = false;
                        mConfig.Save(mWkInfo);

                        brExLayout = CalculateLayout(
                            mWkInfo, mRepSpec, mExplainMergeData,
                            mConfig, workingObjectInfo, out brExTree);
                    }

                    mBranchExplorerViewer.SetLayout(brExLayout, brExTree);

                    availableUsers.AddRange(GetAvailableUsers(brExTree));
                    currentUser = Plastic.API.GetCurrentUser(mRepSpec.Server);

                    usersColorsConfig = BrExUserColorSerializer.LoadConfig();

                    // Updates the names stored in the active and saved filters from the freshly
                    // loaded branches and users, so renamed objects appear with their current
                    // names.
                    UpdateFilterBranchNames(mConfig, brExTree.GetBranches());
                    UpdateFilterUserNames(mConfig, availableUsers);

                    availableReplicationSources = brExTree.GetReplicationSources();
                    configColors = BrExReplicationSourceColorSerializer.Load();
                },
                delegate
                {
                    try
                    {
                        if (waiter.Exception != null)
                        {
                            mShowObjectInBranchExplorer.CancelPendingShow();
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        // The layout did load, but the user is told that hidden branches were
                        // turned off.
                        if (hiddenBranchesNotSupportedException != null)
                            ExceptionsHandler.DisplayException(hiddenBranchesNotSupportedException);

                        mBranchExplorerViewer.SetColorConfig(
                            mWkInfo,
                            mRepSpec,
                            usersColorsConfig,
                            BuildReplicationSourceColors(
                                availableReplicationSources, configColors));

                        if (bInitializeConfig)
                        {
                            mBranchExplorerViewer.Zoom.InitializeZoomLevel();
                        }

                        // Example: if startTickCount was 10000 and the tick count is now 12500,
                        // the recorded calculation time is 2500 ms.
                        mBrExCalculationTime = System.Environment.TickCount - startTickCount;

                        mBranchExplorerViewer.UpdateLayout();
                        RefreshSearchResultsIfNeeded();
                        UpdateEmptyStateVisibility();

                        // Feeds the filter popups with every loaded user and branch, the current
                        // user and the working branch. The working branch marks the current entry
                        // in the branch list.
                        mFiltersPanel.SetData(
                            UserFilterModel.ToModel(availableUsers),
                            UserFilterModel.ToModel(currentUser),
                            BranchFilterModel.ToModel(
                                brExTree.GetBranches(), workingObjectInfo.BranchInfo),
                            BranchFilterModel.ToModel(
                                workingObjectInfo.BranchInfo),
                            null);

                        mFiltersPanel.LoadConfiguration();

                        ShowHelp.ForBranchExplorer(
                            mGuiHelpEvents,
                            mGuiHelp,
                            mBranchExplorerViewer.ExplorerTree,
                            mConfig.DisplayOptions.DateFilter?.StartDate ?? System.DateTime.Now,
                            mBrExCalculationTime,
                            mConfig.DisplayOptions.DisplayOnlyRelevantChangesets,
                            mHelpPanel,
                            false);
                    }
                    finally
                    {
                        // Runs on every path, including the early return on error, so the progress
                        // display is hidden and later refreshes are not blocked.
                        mProgressControls.HideProgress();
                        mIsUpdating = false;
                    }
                });
        }

        /// <summary>
        /// Both the active branch filter, which can be null, and every saved filter are updated
        /// from the same branch list.
        /// </summary>
        static void UpdateFilterBranchNames(
            WorkspaceUIConfiguration config,
            List<BrExBranch> branches)
        {
            if (config.DisplayOptions.BranchFilter != null)
                config.DisplayOptions.BranchFilter.UpdateBranchNames(branches);

            foreach (BranchFilter savedFilter in config.BranchFilters)
            {
                savedFilter.UpdateBranchNames(branches);
            }
        }

        static void UpdateFilterUserNames(
            WorkspaceUIConfiguration config,
            List<ResolvedUser> users)
        {
            if (config.DisplayOptions.UserFilter != null)
                config.DisplayOptions.UserFilter.UpdateUserNames(users);

            foreach (UserFilter savedFilter in config.UserFilters)
            {
                savedFilter.UpdateUserNames(users);
            }
        }

        /// <summary>
        /// When the new home changeset is already drawn, the layout is rebuilt around it without
        /// the full reload. For example, a switch to changeset 120 that the current layout shows
        /// takes the lighter path; one outside the date filter forces Refresh.
        /// </summary>
        void IWorkingObjectRefreshableView.Refresh(WorkingObjectInfo workingObjectInfo)
        {
            if (mIsUpdating)
                return;

            if (IsHomeChangesetVisible(workingObjectInfo.GetChangesetId()))
            {
                SetWorkingObjectInfoAndRecalculateLayout(workingObjectInfo);
                return;
            }

            Refresh();
        }

        bool IsHomeChangesetVisible(long homeChangesetId)
        {
            // Searches the changesets drawn in the current layout, so a changeset hidden by
            // filters counts as not visible.
            return FindDrawInfo.GetChangeset(mBranchExplorerViewer.ExplorerLayout.ChangesetDraws, homeChangesetId) != null;
        }

        /// <summary>
        /// Unlike RefreshAndSelect this does not set mIsUpdating and does not reload users, colours
        /// or search results; it only moves the working object and re-lays out.
        /// </summary>
        void SetWorkingObjectInfoAndRecalculateLayout(WorkingObjectInfo workingObjectInfo)
        {
            ((ProgressControlsForViews)mProgressControls).ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.RecalculateLayout),
                System.TimeSpan.FromMilliseconds(1000));

            CheckRepositorySpecChanged();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                delegate
                {
                    RepObjectInfo homeObjectInfo;
                    // A working object with no branch passes an empty branch name.
                    mBranchExplorerViewer.ExplorerTree.SetCurrentBranchAndChangeset(
                        workingObjectInfo.GetChangesetId(),
                        workingObjectInfo.BranchInfo != null ? workingObjectInfo.BranchInfo.Name : string.Empty, out homeObjectInfo);

                    UpdateWorkingBranchInBranchFilter(workingObjectInfo);

                    // Relevance depends on the current changeset, so it is recalculated after the
                    // home is moved and before the layout is built.
                    mBranchExplorerViewer.ExplorerTree.CalculateRelevantChangesets();

                    BrExLayout brExLayout = null;
                    BrExTree brExTree = null;
                    brExLayout = CalculateLayout(
                        mWkInfo, mRepSpec, mExplainMergeData,
                        mConfig, workingObjectInfo, out brExTree);

                    mBranchExplorerViewer.SetLayout(brExLayout, brExTree);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Keeps the branch filter popup's "current" entry in step with the new working
                    // branch.
                    mFiltersPanel.BranchFilterButtonPanel.FilterPopup.
                        UpdateCurrentModel(BranchFilterModel.ToModel(
                            workingObjectInfo.BranchInfo));

                    mBranchExplorerViewer.UpdateLayout();
                });
        }

        /// <summary>
        /// Keeps a "current branch" filter pointing at the working branch. If the filter holds main
        /// and the user switches to task1, it is replaced by a filter on task1 alone and saved. It
        /// does nothing when there is no branch, when the active filter is of another kind, or when
        /// the branch GUID is already included. mConfig must already be loaded.
        /// </summary>
        void UpdateWorkingBranchInBranchFilter(WorkingObjectInfo workingObjectInfo)
        {
            if (workingObjectInfo.BranchInfo == null)
                return;

            if (!IsWorkingBranchFilter(mConfig.DisplayOptions.BranchFilter))
                return;

            if (mConfig.DisplayOptions.BranchFilter.Contains(
                    workingObjectInfo.BranchInfo.GUID))
                return;

            mConfig.DisplayOptions.BranchFilter = new BranchFilter(
                new List<System.Guid>() { workingObjectInfo.BranchInfo.GUID },
                new List<string>() { workingObjectInfo.BranchInfo.Name },
                PlasticLocalization.GetString(PlasticLocalization.Name.CurrentBranch));
            mConfig.Save(mWkInfo);
        }

        /// <summary>
        /// A filter counts as the working-branch filter by its name alone: any filter whose name
        /// equals the localized "current branch" text matches.
        /// </summary>
        bool IsWorkingBranchFilter(BranchFilter filter)
        {
            return filter != null &&
                    filter.FilterName == PlasticLocalization.GetString(
                        PlasticLocalization.Name.CurrentBranch);
        }

        /// <summary>
        /// Forwards the focused draw object to the updater, which fills the details view.
        /// </summary>
        void IFocusedObjectObserver.DelayedFocusedObjectChanged(ObjectDrawInfo focusedObject)
        {
            mSelectedObjectDataUpdater.UpdateDisplayData(focusedObject);
        }

        void IHelpView.ShowHelp()
        {
            ShowHelp.ForBranchExplorer(
                mGuiHelpEvents,
                mGuiHelp,
                mBranchExplorerViewer.ExplorerTree,
                mConfig.DisplayOptions.DateFilter?.StartDate ?? System.DateTime.Now,
                mBrExCalculationTime,
                mConfig.DisplayOptions.DisplayOnlyRelevantChangesets,
                mHelpPanel,
                true);
        }

        /// <summary>
        /// Persists the details split visibility and width under the type-name key that
        /// InitializeView reads, and the diff height percent that CreateBranchExplorerDiffSplitView
        /// reads. It then removes the handlers set through mEventExceptionsCatcher and disposes the
        /// child controls.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            DetailsViewSettings.SaveDetailsViewSettings(
                PlasticGuiConfig.GetConfigFile(),
                $"{typeof(BranchExplorerView).Name}",
                new DetailsViewSettings.Data(
                    mDetailsViewSplitView.IsSubViewVisible(),
                    mDetailsViewSplitView.GetSubviewSizePercent()));

            PlasticGuiConfig.Get().Configuration.
                EmbeddedBranchExplorerDiffsHeightPercent =
                mEmbeddedDiffViewer.GetSubviewSizePercent();
            PlasticGuiConfig.Get().Save();

            if (mFocusListener != null)
                mFocusListener.RemoveFocusedObjectObserver();

            mEventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton,
                RefreshButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDetailsToggleButton,
                DetailsToggleButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mHelpButton,
                HelpButton_Click);

            mEventExceptionsCatcher.UnsetKeyDownEvent(this,
                BranchExplorerView_KeyDown);

            mEventExceptionsCatcher.UnsetPropertyChangedEvent(this,
                BranchExplorerView_PropertyChanged);

            mSearchField.Dispose();
            mBranchExplorerViewer.Dispose();
            mFiltersPanel.Dispose();
            mDetailsView.Dispose();
            mEmptyStatePanel.Dispose();
            // The help panel exists only outside merge-explanation mode.
            if (mHelpPanel != null)
                mHelpPanel.Dispose();
            mEmbeddedDiffViewer.Dispose();
        }

        /// <summary>
        /// Ignored in merge-explanation mode. Replaces the user and branch filters with one filter
        /// on the given branches, saves it, and re-lays out the data already loaded without
        /// fetching again.
        /// </summary>
        internal void FilterBySelectedBranches(
            IList<BranchInfo> branches,
            bool showRelatedBranches,
            bool displayOnlyPendingToMergeBranches)
        {
            if (mExplainMergeData != null)
                return;

            mConfig.DisplayOptions.UserFilter = null;
            mConfig.DisplayOptions.BranchFilter = new BranchFilter(
                branches.Select(branch => branch.GUID).ToList(),
                branches.Select(branch => branch.BranchName).ToList(),
                GenerateFilterName(branches));
            mConfig.DisplayOptions.ShowRelatedBranches = showRelatedBranches;
            mConfig.DisplayOptions.DisplayOnlyPendingToMergeBranches = displayOnlyPendingToMergeBranches;

            mConfig.Save(mWkInfo);

            mFiltersPanel.LoadConfiguration();

            RecalculateLayout();
        }

        /// <summary>
        /// branches must not be empty, as First throws on an empty sequence. The name is the first
        /// branch's short name plus a count of the others: if the first gives "task1", three
        /// branches give "task1 +2".
        /// </summary>
        static string GenerateFilterName(IEnumerable<BranchInfo> branches)
        {
            string name = Codice.Client.Common.GetBranchName.FromFullBranchName(
                branches.First().BranchName);

            if (branches.Count() == 1)
                return name;

            return name + " +" + (branches.Count() - 1);
        }

        /// <summary>
        /// Ignored during a reload, and also when the changeset is not drawn in the current layout,
        /// for example when filtered out. Otherwise it is selected and scrolled to the top.
        /// </summary>
        internal void NavigateToChangeset(long changesetId)
        {
            if (mIsUpdating)
                return;

            ChangesetDrawInfo changesetInfo = FindDrawInfo.GetChangeset(
                mBranchExplorerViewer.ExplorerLayout.ChangesetDraws,
                changesetId);

            if (changesetInfo == null)
                return;

            mBranchExplorerViewer.SelectObject(
                changesetInfo, ScrollPosition.Top);
        }

        internal void ShowObject(RepObjectInfo objectToShow)
        {
            // Hands the request to ShowObjectInBranchExplorer, which calls back through the IView
            // members below.
            mShowObjectInBranchExplorer.Show(objectToShow);
        }

        //
        // ShowObjectInBranchExplorer.IView implementation
        //

        RepositorySpec ShowObjectInBranchExplorer.IView.RepSpec { get { return mRepSpec; } }

        WorkspaceUIConfiguration ShowObjectInBranchExplorer.IView.Config { get { return mConfig; } }

        BrExLayout ShowObjectInBranchExplorer.IView.ExplorerLayout { get { return mBranchExplorerViewer.ExplorerLayout; } }

        bool ShowObjectInBranchExplorer.IView.IsRefreshing { get { return mIsUpdating; } }

        /// <summary>
        /// The date filter cannot be widened in merge-explanation mode or before the first refresh
        /// has loaded mConfig.
        /// </summary>
        bool ShowObjectInBranchExplorer.IView.CanWidenDateFilter { get { return mExplainMergeData == null && mConfig != null; } }

        void ShowObjectInBranchExplorer.IView.SelectObject(ObjectDrawInfo drawInfo)
        {
            // Centres the object and then gives focus to the canvas so keyboard navigation starts
            // from it.
            mBranchExplorerViewer.SelectObject(drawInfo, ScrollPosition.Center);
            mBranchExplorerViewer.FocusCanvas();
        }

        void ShowObjectInBranchExplorer.IView.SaveConfiguration()
        {
            mConfig.Save(mWkInfo);
        }

        void ShowObjectInBranchExplorer.IView.LoadFiltersConfiguration()
        {
            mFiltersPanel.LoadConfiguration();
        }

        void ShowObjectInBranchExplorer.IView.Refresh()
        {
            RefreshAndSelect(null);
        }

        void ShowObjectInBranchExplorer.IView.ShowObjectNotVisibleWarning()
        {
            GuiMessage.ShowWarning(PlasticLocalization.GetString(PlasticLocalization.Name.ShowOnBranchExplorerNoVisibleObjectMessage));
        }

        void ShowObjectInBranchExplorer.IView.Post(System.Action action)
        {
            // Queued at background priority so the action runs after pending higher-priority
            // dispatcher work.
            PlasticDispatcher.Post(action, Avalonia.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Enters merge-explanation mode. The repository comes from the explanation data and is
        /// pushed to every component holding one. Filters are hidden and stale details cleared
        /// before the reload.
        /// </summary>
        internal void UpdateExplainMergeData(RepositoryExplainMergeData explainMergeData)
        {
            mExplainMergeData = explainMergeData;
            mRepSpec = explainMergeData.RepSpec;

            UpdateRepositorySpecInViews(mRepSpec);

            mFiltersPanel.IsVisible = false;

            mDetailsView.Clear();

            Refresh();
        }

        internal void ShowOptionsDialog()
        {
            BranchExplorerOptionsWindow.ShowAsync(
                mBranchExplorerViewer, this, mGuiHelpEvents, mConfig, mWindow);
        }

        /// <summary>
        /// With explanation data the layout ignores the rules and the working object. Otherwise the
        /// filters come from the configured rules, since GetFilters gets no custom data.
        /// </summary>
        static BrExLayout CalculateLayout(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RepositoryExplainMergeData explainMergeData,
            WorkspaceUIConfiguration config,
            WorkingObjectInfo workingObjectInfo,
            out BrExTree brExTree)
        {
            if (explainMergeData != null)
            {
                return Plastic.API.GetBranchExplorerLayout(
                    wkInfo, explainMergeData,
                    config.DisplayOptions,
                    out brExTree);
            }

            return Plastic.API.GetBranchExplorerLayout(
                wkInfo,
                repSpec,
                GetFilters(wkInfo, repSpec, config.Rules, null),
                config.DisplayOptions,
                workingObjectInfo,
                out brExTree);
        }

        /// <summary>
        /// Gathers the distinct owners of every changeset, branch and label, skipping owners that
        /// are null or have empty data. They are resolved in one call to the main repository's
        /// server. For example, five changesets by one owner and a branch by another give two
        /// SEIDs.
        /// </summary>
        static IEnumerable<ResolvedUser> GetAvailableUsers(BrExTree brExTree)
        {
            HashSet<SEID> ownerSEIDs = new HashSet<SEID>();

            foreach (BrExChangeset changeset in brExTree.GetChangesetsSortedByDate())
            {
                if (changeset.Owner == null || string.IsNullOrEmpty(changeset.Owner.Data))
                    continue;

                ownerSEIDs.Add(changeset.Owner);
            }

            foreach (BrExBranch branch in brExTree.GetBranches())
            {
                if (branch.Owner == null || string.IsNullOrEmpty(branch.Owner.Data))
                    continue;

                ownerSEIDs.Add(branch.Owner);
            }

            foreach (BrExLabel label in brExTree.GetLabels())
            {
                if (label.Owner == null || string.IsNullOrEmpty(label.Owner.Data))
                    continue;

                ownerSEIDs.Add(label.Owner);
            }

            return Plastic.API.GetUserNames(
                brExTree.GetMainRepInfo().Server,
                ownerSEIDs.ToList());
        }

        /// <summary>
        /// Combines the replication sources found in the tree with the saved colour entries through
        /// ReplicationSourcesColorConfig.Build, giving it FromRepSpec to turn a RepositorySpec into
        /// an entry.
        /// </summary>
        static List<BrExReplicationSourceColor> BuildReplicationSourceColors(
            List<RepositorySpec> availableReplicationSources,
            List<BrExReplicationSourceColor> configColors)
        {
            ReplicationSourcesColorConfig brExRepColorConfig =
                ReplicationSourcesColorConfig.Build(
                    availableReplicationSources,
                    configColors,
                    BrExReplicationSourceColor.FromRepSpec);

            return brExRepColorConfig.ConfigReplicationSources;
        }

        void DetailsToggleButton_Click(object sender, System.EventArgs e)
        {
            // Read in the click handler, so IsChecked already holds the state the click produced.
            if (mDetailsToggleButton.IsChecked.Value)
            {
                ShowDetailsView();
                return;
            }

            HideDetailsView();
        }

        void RefreshButton_Click(object sender, System.EventArgs e)
        {
            if (mGuiHelp != null)
            {
                // Refresh clicks are reported to GuiHelp. It is null in merge-explanation mode, so
                // nothing is reported there.
                mGuiHelp.NotifyPossibleFrustration(
                    ViewType.BranchExplorerView,
                    "refresh",
                    System.DateTime.UtcNow);
            }

            Refresh();
        }

        /// <summary>
        /// Resets to a one-month date filter with all other filters off. A full reload is needed
        /// if hidden branches were shown or the date filter changed, because both decide the
        /// fetched data. Otherwise a layout recalculation is enough.
        /// </summary>
        void ResetFiltersClick()
        {
            // Filters cannot be edited in merge-explanation mode.
            if (mExplainMergeData != null)
                return;

            // Compared before the overwrite below. A null date filter gives null, which differs
            // from OneMonthAgo, so it counts as changed.
            bool bDateFilterChanged =
                mConfig.DisplayOptions.DateFilter?.SinceTimeType != SinceTimeType.OneMonthAgo;
            mConfig.DisplayOptions.DateFilter = DateFilter.OneMonthAgo;
            mConfig.DisplayOptions.BranchFilter = null;
            mConfig.DisplayOptions.UserFilter = null;
            mConfig.DisplayOptions.DisplayOnlyRelevantChangesets = false;
            mConfig.DisplayOptions.DisplayOnlyPendingToMergeBranches = false;
            mConfig.DisplayOptions.ShowRelatedBranches = false;
            // Captured before being cleared: true means hidden branches were on, and turning them
            // off changes what is fetched.
            bool bShowHiddenBranchesChanged = mConfig.DisplayOptions.ShowHiddenBranches;
            mConfig.DisplayOptions.ShowHiddenBranches = false;
            mConfig.Save(mWkInfo);
            mFiltersPanel.LoadConfiguration();

            if (bShowHiddenBranchesChanged || bDateFilterChanged)
            {
                RefreshAndSelect(null);
                return;
            }

            RecalculateLayout();
        }

        void HelpButton_Click(object sender, System.EventArgs args)
        {
            ((IHelpView)this).ShowHelp();
        }

        /// <summary>
        /// Reacts only to the first bounds change from null or empty, which is when the view first
        /// gets a size. Only then is the details side view opened if the saved toggle state asks
        /// for it.
        /// </summary>
        void BranchExplorerView_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != Visual.BoundsProperty)
                return;

            if (e.OldValue != null && !((Rect)e.OldValue).IsEmpty())
                return;

            if (mDetailsToggleButton.IsChecked.Value &&
                !mDetailsViewSplitView.IsSubViewVisible())
                ShowDetailsView();
        }

        void BranchExplorerView_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (!GetPlasticShortcut.ForSearch().Matches(keyEvent))
                return;

            // Marked handled so the shortcut does not also reach other handlers.
            keyEvent.Handled = true;

            mSearchField.SelectAllAndFocusAsync();
        }

        static WorkingObjectInfo CalculateWorkingObjectInfo(WorkspaceInfo wkInfo)
        {
            // A temporary workspace has no working object to mark.
            return wkInfo.IsTemporary ?
                WorkingObjectInfo.Empty :
                WorkingObjectInfo.Calculate(wkInfo);
        }

        void RefreshSearchResultsIfNeeded()
        {
            // A search deferred during the reload replaces the current one in OnVisualsUpdated, so
            // refreshing the old search now would be wasted.
            if (mIsPendingToApplySearch)
                return;

            mBranchExplorerViewer.Search.RefreshCurrentSearch();
            UpdateSearchCounter();
        }

        void UpdateEmptyStateVisibility()
        {
            // With no columns to draw, the canvas is swapped for the empty-state panel, whose
            // action resets filters.
            if (mBranchExplorerViewer.ExplorerLayout.ColumnDraws.Count == 0)
            {
                mBranchExplorerViewer.IsVisible = false;
                mEmptyStatePanel.IsVisible = true;
                return;
            }

            mBranchExplorerViewer.IsVisible = true;
            mEmptyStatePanel.IsVisible = false;
        }

        /// <summary>
        /// The workspace can point at another repository since the last load. When it does, every
        /// component holding the old spec is updated. Merge-explanation mode keeps its own
        /// repository, and a null or equal spec changes nothing.
        /// </summary>
        void CheckRepositorySpecChanged()
        {
            if (mExplainMergeData != null)
                return;

            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(mWkInfo);
            if (repSpec == null || repSpec.Equals(mRepSpec))
                return;

            mRepSpec = repSpec;

            UpdateRepositorySpecInViews(mRepSpec);
        }

        /// <summary>
        /// Every component built with the repository spec that needs to follow a change is listed
        /// here.
        /// </summary>
        void UpdateRepositorySpecInViews(RepositorySpec repSpec)
        {
            mSelectedObjectResolver.UpdateRepositorySpec(repSpec);
            mSelectedObjectDataUpdater.UpdateRepositorySpec(repSpec);
            mEmptyStatePanel.UpdateRepositorySpec(repSpec);
            mBranchExplorerViewer.UpdateRepositorySpec(repSpec);
            mFiltersPanel.UpdateRepositorySpec(repSpec);
        }

        void UpdateSearchCounter()
        {
            mSearchField.UpdateSearchCounter(
                mBranchExplorerViewer.Search.CurrentSearchIndex,
                mBranchExplorerViewer.Search.TotalSearchResults);
        }

        /// <summary>
        /// Clears the deferred flag first so RefreshSearchResultsIfNeeded stops skipping.
        /// </summary>
        void ApplySearch()
        {
            mIsPendingToApplySearch = false;
            ApplyNewSearchIfChanged();
        }

        /// <summary>
        /// Returns true only when the trimmed text gives a new search, so "  main " after "main"
        /// counts as unchanged and returns false. A new search is recorded as a help event and its
        /// first result is focused.
        /// </summary>
        bool ApplyNewSearchIfChanged()
        {
            if (!mBranchExplorerViewer.Search.FindItemsIfChanged(
                    mSearchField.Text.Trim()))
                return false;

            mGuiHelpEvents.AddGuiEvent("brex-search", System.DateTime.Now);

            mBranchExplorerViewer.Search.FocusFirstSearchResult();
            UpdateSearchCounter();

            return true;
        }

        /// <summary>
        /// Flips the switch and then raises a click on it, so the popup's own click handler applies
        /// the filter as if the user had clicked.
        /// </summary>
        void ToggleOnlyRelevant()
        {
            ToggleSwitch toggleSwitch = mFiltersPanel.OtherFilterButtonPanel.FilterPopup.RelevantChangesToggleSwitch;
            toggleSwitch.IsChecked = !mFiltersPanel.OtherFilterButtonPanel.FilterPopup.RelevantChangesToggleSwitch.IsChecked;

            mFiltersPanel.OtherFilterButtonPanel.FilterPopup.RelevantChangesToggleSwitch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        void ShowDetailsView()
        {
            mDetailsViewSplitView.ShowSubview();
            mSelectedObjectDataUpdater.SetDetailsViewVisible(true);
        }

        /// <summary>
        /// Hiding the side view also closes the embedded diff and clears the details, so reopening
        /// starts empty.
        /// </summary>
        void HideDetailsView()
        {
            mDetailsViewSplitView.HideSubview();
            mSelectedObjectDataUpdater.SetDetailsViewVisible(false);
            mEmbeddedDiffViewer.HideSubview();
            mDetailsView.Clear();
        }

        static FilterCollection GetFilters(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            List<Rule> rulesConfig,
            CustomFilterData customFilterData)
        {
            // With no custom data the filters come from the rules.
            if (customFilterData == null)
                return ObtainFilters.FromRules(wkInfo, repSpec, rulesConfig);

            return CustomBranchExplorer.BuildCustomSelectedBranchesFilter(
                customFilterData);
        }

        void InitializeView(
            IPlasticWebRestApi restApi,
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            AsyncMergeRequestLoader mergeRequestLoader,
            NotifyStatusBar notifyStatusBar,
            bool forMergeExplanation)
        {
            // These fields must be set before BuildComponents, because the builders read them.
            mRepSpec = repSpec;
            mWkInfo = wkInfo;
            mWindow = window;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mGuiHelpEvents = guiHelpEvents;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mNotifyStatusBar = notifyStatusBar;

            // Help is created only outside merge-explanation mode, which is why later code checks
            // mGuiHelp for null.
            if (!forMergeExplanation)
                mGuiHelp = GuiHelp.ForPlastic();

            // The key is the type name, the same one Dispose saves under.
            DetailsViewSettings.Data detailsViewSettingsData =
                DetailsViewSettings.GetDetailsViewSettings(
                    PlasticGuiConfig.GetConfigFile(),
                    $"{typeof(BranchExplorerView).Name}");

            BuildComponents(
                restApi,
                guiHelpEvents,
                mergeRequestWindowLauncher,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                mergeRequestLoader,
                forMergeExplanation,
                detailsViewSettingsData);

            ShowMainView();

            // Created after the components because it needs the built details view.
            mSelectedObjectDataUpdater = new SelectedObjectDataUpdater(
                mRepSpec, mDetailsView);

            mEventExceptionsCatcher.SetKeyDownEvent(this,
                BranchExplorerView_KeyDown);

            mEventExceptionsCatcher.SetPropertyChangedEvent(this,
                BranchExplorerView_PropertyChanged);
        }

        void BuildComponents(
            IPlasticWebRestApi restApi,
            GuiHelpEvents guiHelpEvents,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            AsyncMergeRequestLoader mergeRequestLoader,
            bool forMergeExplanation,
            DetailsViewSettings.Data detailsViewSettingsData)
        {
            if (!forMergeExplanation)
            {
                mHelpPanel = HelpPanel.BuildForPlastic(
                    ViewType.BranchExplorerView,
                    BuildHelpActions(),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Query));

                // The help panel is docked at the bottom and added first. The explorer, added
                // last, then fills the rest of the DockPanel.
                DockPanel.SetDock(mHelpPanel, Dock.Bottom);
            }

            Panel branchExplorerView = BuildBranchExplorerView(
                restApi,
                guiHelpEvents,
                mergeRequestWindowLauncher,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                mergeRequestLoader,
                detailsViewSettingsData);

            var container = new DockPanel();

            if (!forMergeExplanation)
                container.Children.Add(mHelpPanel);

            container.Children.Add(branchExplorerView);

            MainView = container;
        }

        Panel BuildBranchExplorerView(
            IPlasticWebRestApi restApi,
            GuiHelpEvents guiHelpEvents,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            AsyncMergeRequestLoader mergeRequestLoader,
            DetailsViewSettings.Data detailsViewSettingsData)
        {
            var branchExplorerView = new DockPanel();

            // Must run before CreateContentPanel, which hands the refresh button, filters panel
            // and help button to the progress controls.
            Panel buttonsArea = CreateButtonsArea(detailsViewSettingsData.IsOpened);

            Panel horizontalSeparator = Separators.CreateHorizontalSeparator();

            Grid contentPanel = CreateContentPanel(
                restApi,
                guiHelpEvents,
                mergeRequestWindowLauncher,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                mergeRequestLoader,
                detailsViewSettingsData.WidthPercent);

            DockPanel.SetDock(buttonsArea, Dock.Top);
            DockPanel.SetDock(horizontalSeparator, Dock.Top);

            branchExplorerView.Children.Add(buttonsArea);
            branchExplorerView.Children.Add(horizontalSeparator);
            branchExplorerView.Children.Add(contentPanel);

            return branchExplorerView;
        }

        Grid CreateContentPanel(
            IPlasticWebRestApi restApi,
            GuiHelpEvents guiHelpEvents,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            AsyncMergeRequestLoader mergeRequestLoader,
            double detailsViewWidthPercent)
        {
            // Also creates mBranchExplorerViewer as a side effect. The progress controls below
            // need its buttons, so this call must come first.
            mEmbeddedDiffViewer = CreateBranchExplorerDiffSplitView(
                guiHelpEvents, mergeRequestLoader);

            mEmptyStatePanel = new EmptyStatePanel(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchExplorerEmptyStateDescription),
                ResetFiltersClick,
                mRepSpec);

            mEmptyStatePanel.IsVisible = false;

            // The canvas and the empty-state panel share one cell, and UpdateEmptyStateVisibility
            // shows one of them at a time.
            var stackPanel = new Panel();

            stackPanel.Children.Add(mEmbeddedDiffViewer);
            stackPanel.Children.Add(mEmptyStatePanel);

            var progressControlWithOverlay = new OverlayProgressControl(stackPanel);

            // The split view's main area is the overlay; the details view is set as its subview
            // below.
            mDetailsViewSplitView = new PlasticSplitView(progressControlWithOverlay);
            
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar, progressControlWithOverlay,
                new Control[] {
                mRefreshButton,
                mBranchExplorerViewer.SettingsButton,
                mBranchExplorerViewer.HomeButton,
                mBranchExplorerViewer.ZoomInButton,
                mBranchExplorerViewer.ZoomOutButton,
                mFiltersPanel,
                mHelpButton});

            // The details view gets the embedded diff viewer, and SetDetailsView below links the
            // diff viewer back to it.
            mDetailsView = DetailsView.Build(
                mRepSpec,
                mWkInfo,
                mEmbeddedDiffViewer.DiffViewer,
                this,
                mNotifyStatusBar,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                mEmbeddedDiffViewer,
                mWindow,
                mGuiHelpEvents,
                mProgressControls,
                "embedded diff from branch explorer",
                mergeRequestWindowLauncher,
                mergeRequestLoader,
                true);

            mDetailsView.ClipToBounds = true;

            mEmbeddedDiffViewer.SetDetailsView(mDetailsView);

            // The saved width percent restores the side view's size; the subview is shown later,
            // from the saved toggle state.
            mDetailsViewSplitView.SetSubview(mDetailsView, detailsViewWidthPercent, 332, -1);

            // The context menu is initialised after the progress controls and selection resolver
            // exist, because it receives both.
            mBranchExplorerViewer.InitializeBranchExplorerViewMenu(
                restApi,
                mWkInfo,
                mWindow,
                mSwitcher,
                mMergeViewLauncher,
                mSelectedObjectResolver,
                mProgressControls,
                mOpenedCodeReviewWindows,
                mergeRequestWindowLauncher,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                this,
                mNotifyStatusBar);

            return mDetailsViewSplitView;
        }

        EmbeddedDiffViewer CreateBranchExplorerDiffSplitView(
            GuiHelpEvents guiHelpEvents,
            AsyncMergeRequestLoader mergeRequestLoader)
        {
            // Builds the explorer viewer first; the diff viewer wraps it as its main content.
            mBranchExplorerViewer = CreateBranchExplorerArea(
                guiHelpEvents, mergeRequestLoader);

            // The initial diff height comes from the configuration value that Dispose writes back,
            // with a minimum of DIFF_VIEWER_MIN_HEIGHT.
            return new EmbeddedDiffViewer(
                mRepSpec,
                mWkInfo,
                mWindow,
                mBranchExplorerViewer,
                PlasticGuiConfig.Get().Configuration.
                    EmbeddedBranchExplorerDiffsHeightPercent,
                DIFF_VIEWER_MIN_HEIGHT);
        }

        BranchExplorerViewer CreateBranchExplorerArea(
            GuiHelpEvents guiHelpEvents,
            AsyncMergeRequestLoader mergeRequestLoader)
        {
            // The focus listener reports focus changes back to this view through
            // DelayedFocusedObjectChanged; Dispose removes the observer.
            mFocusListener = new BranchExplorerFocusListener();
            mFocusListener.AddFocusedObjectObserver(this);

            IIssueTrackerExtension issueTrackerExtension =
                Plastic.API.GetIssueTracker(Codice.Client.BaseCommands.Config.GlobalConfig.Instance, mWkInfo);

            // The selection, the resolver and the viewer share one focus listener and one
            // selection object, so the menu and the details view see the same current object.
            var selection = new BranchExplorerSelection(mFocusListener);
            mSelectedObjectResolver = new BranchExplorerSelectedObjectResolver(
                mRepSpec, selection);

            // The view itself is passed in three places.
            var brViewer = new BranchExplorerViewer(
                mWkInfo,
                mWindow,
                mRepSpec,
                issueTrackerExtension,
                selection,
                this,
                guiHelpEvents,
                mergeRequestLoader,
                this,
                this);

            return brViewer;
        }

        Panel CreateButtonsArea(bool isDetailsViewOpened)
        {
            var buttonsArea = new DockPanel();
            buttonsArea.Margin = new Thickness(5.0, 0.0, 5.0, 0.0);
            mRefreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Refresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.Refresh) + " (" +
                    GetPlasticShortcut.ForRefresh().ToDisplayString() +
                    ")",
                18.0);
            mEventExceptionsCatcher.SetClickEvent(
                mRefreshButton,
                RefreshButton_Click);

            mFiltersPanel = new FiltersPanel(
                mWkInfo,
                mRepSpec,
                PlasticGui.WorkspaceWindow.Filters.FilterableViewType.BranchExplorer,
                this);

            mDetailsToggleButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowExtendedInformation));
            // Only sets the toggle; the details view is opened later by
            // BranchExplorerView_PropertyChanged, once the view has a size.
            mDetailsToggleButton.IsChecked = isDetailsViewOpened;
            ToolTip.SetTip(mDetailsToggleButton,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ExtendedInfoPanelExpandHelp));
            mEventExceptionsCatcher.SetClickEvent(
                mDetailsToggleButton,
                DetailsToggleButton_Click);

            Panel searchAndHelpArea = CreateSearchAndHelpArea();

            var leftButtonsPanel = EntriesPacker.CreateHPanel(
                10.0,
                new Control[] {
                    mRefreshButton,
                    mFiltersPanel
                });
            leftButtonsPanel.Margin = new Thickness(0.0, 5.0);

            var rightButtonsPanel = EntriesPacker.CreateHPanel(
                5.0,
                new Control[] {
                    mDetailsToggleButton,
                    Separators.CreateVerticalSeparator(),
                    searchAndHelpArea
                });
            rightButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;

            buttonsArea.Children.Add(leftButtonsPanel);
            buttonsArea.Children.Add(rightButtonsPanel);

            return buttonsArea;
        }

        Panel CreateSearchAndHelpArea()
        {
            mSearchField = new BrExSearchField(this);

            mHelpButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.HelpContents),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpActionButtonHint),
                18.0);
            mEventExceptionsCatcher.SetClickEvent(
                mHelpButton,
                HelpButton_Click);

            return EntriesPacker.CreateHPanel(
                5,
                new Control[] { mSearchField, mHelpButton });
        }

        /// <summary>
        /// Actions the help panel can trigger: opening the options dialog and toggling the
        /// relevant-changesets filter.
        /// </summary>
        Dictionary<HelpAction, System.Action> BuildHelpActions()
        {
            return new Dictionary<HelpAction, System.Action>()
            {
                { HelpAction.SETTINGS, ShowOptionsDialog },
                { HelpAction.ONLY_RELEVANT_BRANCHES, ToggleOnlyRelevant }
            };
        }

        /// <summary>
        /// Starts true so the first drawn layout goes to home instead of restoring a position that
        /// was never saved.
        /// </summary>
        bool mIsFirstLoad = true;
        bool mIsUpdating;
        /// <summary>
        /// Set when search text changes during a reload; cleared by ApplySearch.
        /// </summary>
        bool mIsPendingToApplySearch;
        /// <summary>
        /// Elapsed milliseconds of the last full reload, passed to the help logic.
        /// </summary>
        int mBrExCalculationTime;

        /// <summary>
        /// Null until the first RefreshAndSelect loads it, so members that read it before then must
        /// not run.
        /// </summary>
        WorkspaceUIConfiguration mConfig;
        /// <summary>
        /// Non-null means merge-explanation mode; several filter and repository operations return
        /// early in that case.
        /// </summary>
        RepositoryExplainMergeData mExplainMergeData;

        Button mRefreshButton;
        FiltersPanel mFiltersPanel;
        BrExSearchField mSearchField;
        Button mHelpButton;
        EmbeddedDiffViewer mEmbeddedDiffViewer;
        ToggleButton mDetailsToggleButton;
        BranchExplorerViewer mBranchExplorerViewer;
        EmptyStatePanel mEmptyStatePanel;
        BranchExplorerFocusListener mFocusListener;
        HelpPanel mHelpPanel;

        PlasticSplitView mDetailsViewSplitView;
        DetailsView mDetailsView;

        IProgressControls mProgressControls;
        GuiHelp mGuiHelp;

        SelectedObjectDataUpdater mSelectedObjectDataUpdater;
        BranchExplorerSelectedObjectResolver mSelectedObjectResolver;
        NotifyStatusBar mNotifyStatusBar;

        IncomingChangesUpdater mIncomingChangesUpdater;
        ShelvedChangesUpdater mShelvedChangesUpdater;

        OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        GuiHelpEvents mGuiHelpEvents;

        IMergeViewLauncher mMergeViewLauncher;
        IViewSwitcher mSwitcher;
        PlasticWindow mWindow;
        WorkspaceInfo mWkInfo;
        RepositorySpec mRepSpec;

        readonly ShowObjectInBranchExplorer mShowObjectInBranchExplorer;
        /// <summary>
        /// Each handler set through this catcher is unset through it in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        const int DIFF_VIEWER_MIN_HEIGHT = 400;
    }

}
