/*
 * Builds and drives the branches list of a workspace window: a toolbar, a query panel, a
 * filterable tree or list of branches, an embedded diff viewer and a collapsible details pane. The
 * constructor creates and wires the child controls through BuildComponents, loads the default
 * query and calls Refresh, which hands those controls to FillBranchesView to run the query and
 * fill the tree. Branch commands from menus, keys and double taps read the current selection
 * through BranchesTreeSelection and pass it to BranchOperations, ReplicationOperations, dialogs or
 * diff windows. Commands that need current branch data first refetch the branch by GUID on a
 * ThreadWaiter and continue in its completion callback. Event handlers are attached through one
 * EventExceptionsCatcher and detached in Dispose, which also saves the layout settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.LogWrapper;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Theme;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Replication;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.Update.SwitchController;
using PlasticGui.WorkspaceWindow.Update;

using ColumnDefinition = Avalonia.Controls.ColumnDefinition;
using HorizontalAlignment = Avalonia.Layout.HorizontalAlignment;
using IPlasticTreeNode = PlasticGui.IPlasticTreeNode;
using MouseButton = Avalonia.Input.MouseButton;
using Orientation = Avalonia.Layout.Orientation;
using PlasticDispatcher = AppUiFramework.Threading.PlasticDispatcher;
using PlasticThreadOperation = Codice.Client.Common.Threading.PlasticThread.Operation;
using Thickness = Avalonia.Thickness;
using TreeSelectionModelSelectionChangedEventArgs = Avalonia.Controls.Selection.TreeSelectionModelSelectionChangedEventArgs;
using IThreadWaiter = Codice.Client.Common.Threading.IThreadWaiter;
using Rect = Avalonia.Rect;
using Border = Avalonia.Controls.Border;
using PathIcon = Avalonia.Controls.PathIcon;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    /// <summary>
    /// Acts as the host object for many small interfaces, so the same instance is passed as filter
    /// source, query text source, content switcher, hidden-branches toggle, view mode switcher and
    /// menu operations target to its collaborators. Most state lives in readonly fields assigned
    /// once during construction; only the empty state panel and the disposed flag change later.
    /// </summary>
    internal class BranchesView : OverlappedView,
        IRefreshableView,
        IFocusableView,
        FiltersPanel.IFilterableView,
        IQueryRefreshableView,
        IBranchMenuOperations,
        IBranchesViewMenuOperations,
        IShowInBranchExplorerMenuOperations,
        IExternalToolsMenuOperations,
        MainMenu.IMainMenuActions,
        IGetFilter,
        IGetQueryText,
        FillBranchesView.IShowContentView,
        FillBranchesView.IShowHiddenBranchesButton,
        BranchesViewModePanel.ISwitchViewMode,
        IDisposable
    {
        /// <summary>
        /// These accessors hand out the child controls built in BuildComponents without wrapping
        /// them, so callers get the same instances this view has attached its handlers to.
        /// </summary>
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }
        internal TreeDataGrid Table { get { return mBranchesTree.Tree; } }
        internal ContextMenu Menu { get { return mBranchesViewMenu.Menu; } }
        internal QueryPanel QueryArea { get { return mQueryArea; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal ToggleButton ShowHiddenBranchesButton { get { return mShowHiddenBranchesButton; } }
        internal Border ContentArea { get { return mContentArea; } }
        internal DetailsView DetailsView { get { return mDetailsView; } }
        internal ToggleButton DetailsToggleButton { get { return mDetailsToggleButton; } }
        internal EmbeddedDiffViewer EmbeddedDiffViewer { get { return mEmbeddedDiffViewer; } }
        internal BranchesViewMergeRequestTooltipPopup MergeRequestTooltipPopup { get { return mMergeRequestTooltipPopup; } }

        internal BranchesView(
            IPlasticWebRestApi restApi,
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
            NotifyStatusBar notifyStatusBar)
        {
            // Dependencies are stored before BuildComponents runs because the build reads several
            // of these fields directly (the merge request loader, the help events) rather than
            // through its parameters.
            mRestApi = restApi;
            mWkInfo = wkInfo;
            // The repository spec is resolved once from the workspace and reused for the filters
            // panel, diff viewer, details view, empty state panel and the show-in-branch-explorer
            // check.
            mRepSpec = Plastic.API.GetRepositorySpec(mWkInfo);
            mWindow = window;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mGuiHelpEvents = guiHelpEvents;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mNotifyStatusBar = notifyStatusBar;

            mGuiHelp = GuiHelp.ForPlastic();

            // Assigned before BuildComponents on purpose: the column set and the cell renderer
            // built there check mMergeRequestLoader, so the merge request column only appears when
            // a loader was passed in.
            mMergeRequestLoader = mergeRequestLoader;

            // A null loader is allowed; every use of it below is guarded, and the matching
            // unsubscription happens in Dispose.
            if (mMergeRequestLoader != null)
                mMergeRequestLoader.MergeRequestsLoaded += MergeRequestsLoadFinished;

            // The view is passed four times because it implements each of the callback interfaces
            // FillBranchesView needs; FillBranchesView is created before BuildComponents because
            // the tree's cell renderer and empty-state callback come from it.
            mFillBranchesView = new FillBranchesView(
                wkInfo, mGuiHelp, guiHelpEvents, this, this, this, this);

            // Details pane visibility and width are read from the GUI config under the
            // "BranchesView" key, the same key Dispose writes back to.
            DetailsViewSettings.Data detailsViewSettings = DetailsViewSettings.
                GetDetailsViewSettings(PlasticGuiConfig.GetConfigFile(),
                "BranchesView");

            // All child controls come back through out parameters so they can land in readonly
            // fields; the cell render lambdas built inside read mViewModePanel and
            // mShowHiddenBranchesButton only when invoked, after these out assignments have
            // completed.
            BuildComponents(
                mExpandedNodesCache, mRepSpec, wkInfo, window, notifyStatusBar,
                detailsViewSettings, mFillBranchesView,
                mergeRequestWindowLauncher,
                mergeRequestLoader,
                out mEmbeddedDiffViewer,
                out mBranchesTree,
                out mViewModePanel,
                out mRefreshButton,
                out mFiltersPanel,
                out mShowHiddenBranchesButton,
                out mShowHiddenBranchesImage,
                out mAdvancedButton,
                out mDetailsToggleButton,
                out mFilterEntry,
                out mHelpButton,
                out mQueryArea,
                out mContentArea,
                out mDetailsViewSplitView,
                out mDetailsView,
                out mHelpPanel,
                out mProgressControls);

            // Shows the DockPanel that BuildComponents stored in MainView.
            ShowMainView();

            if (mMergeRequestLoader != null)
            {
                // The tooltip popup only exists when a merge request loader exists; it is added as
                // a logical child so it joins this view's logical tree.
                mMergeRequestTooltipPopup = new BranchesViewMergeRequestTooltipPopup(
                    wkInfo, mRepSpec,
                    mBranchesTree.Tree,
                    mMergeRequestLoader,
                    mergeRequestWindowLauncher);

                LogicalChildren.Add(mMergeRequestTooltipPopup);
            }

            // Selection changes call Run on this runner instead of updating the details pane
            // directly; the runner is what later invokes DelayedSelectionChanged.
            mDelayedActionRunner = new DelayedActionRunner(
                50, 150, DelayedSelectionChanged);

            // BranchOperations performs the actual branch commands; it is given this view for
            // refresh callbacks, the shared progress controls, and reports and questioners bound
            // to the window for switch and shelve flows.
            mBranchOperations = new BranchOperations(
                wkInfo, window.WorkspacePanel.WorkspaceView,
                mergeViewLauncher, this, ViewType.BranchesView,
                mProgressControls,
                new UpdateReport(window),
                new ApplyShelveReport(window),
                new ContinueWithPendingChangesQuestionerBuilder(window, switcher),
                new ShelvePendingChangesQuestionerBuilder(window),
                new ApplyShelveWithConflictsQuestionerBuilder(window),
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                new EnableSwitchAndShelveFeature(wkInfo, window.DialogHost));

            // The menu is built with the temporary-workspace flag, which it can use to restrict
            // entries for temporary workspaces.
            mBranchesViewMenu = BranchesViewMenu.BuildForBranchesView(
                this, this, this, this, mWkInfo.IsTemporary);

            // Only Bounds changes matter to the handler; it is used to open the details pane once
            // the view first receives a size.
            mEventExceptionsCatcher.SetPropertyChangedEvent(this, BranchesView_PropertyChanged);

            // Query history and the default query must be loaded before Refresh, because Refresh
            // starts by calling UpdateQuery on the query area.
            mQueryArea.ReloadQueryHistory();
            mQueryArea.LoadDefaultQuery();

            Refresh();
        }

        /// <summary>
        /// Dispatches the subset of main menu actions this view supports; any other action is
        /// silently ignored.
        /// </summary>
        void MainMenu.IMainMenuActions.PerformAction(MainMenuAction action)
        {
            switch (action)
            {
                case MainMenuAction.Merge: MergeAction(); break;
                case MainMenuAction.CreateBranch: CreateBranchAction(); break;
                case MainMenuAction.SwitchToBranch: SwitchToAction(); break;
                case MainMenuAction.Refresh: RefreshAction(); break;
            }
        }

        void MergeAction()
        {
            MergeBranch();
        }

        void CreateBranchAction()
        {
            CreateBranch();
        }

        void SwitchToAction()
        {
            SwitchToBranch();
        }

        void RefreshAction()
        {
            Refresh();
        }

        /// <summary>
        /// Enablement mirrors PerformAction: nothing is enabled while FillBranchesView is filling,
        /// merge, create and switch need exactly one selected row (two or zero selected gives
        /// false), and refresh is always allowed otherwise.
        /// </summary>
        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            try
            {
                if (mFillBranchesView.IsUpdating)
                    return false;

                switch (action)
                {
                    case MainMenuAction.Merge:
                    case MainMenuAction.CreateBranch:
                    case MainMenuAction.SwitchToBranch:
                        return GetSelectedBranchesCount() == 1;
                    case MainMenuAction.Refresh:
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // A failure while checking is logged and reported as disabled rather than thrown
                // back into the menu code.
                ExceptionsHandler.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Full reload: commits the query text, drops cached merge request data so it is reloaded
        /// for the new rows, and asks FillBranchesView to apply filters and rerun the query with
        /// the current view mode and hidden-branches toggle; the null arguments mean no rows to
        /// reselect and no date filter change.
        /// </summary>
        public void Refresh()
        {
            mQueryArea.UpdateQuery();

            mMergeRequestLoader?.Clean();

            mFillBranchesView.InitializeFiltersAndFillView(
                mBranchesTree,
                mProgressControls,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                null,
                mViewModePanel.ViewMode,
                mShowHiddenBranchesButton.IsChecked == true,
                null,
                null,
                null);

            // The details pane is refreshed separately because filling the tree does not touch it.
            mDetailsView.Refresh();
        }

        /// <summary>
        /// Focus is requested on the tree itself so keyboard shortcuts reach BranchesTable_KeyDown.
        /// </summary>
        void IFocusableView.Focus()
        {
            mBranchesTree.Tree.FocusAsync();
        }

        /// <summary>
        /// Text filtering re-filters the rows already loaded through UpdateView instead of
        /// rerunning the query.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            mFillBranchesView.UpdateView(mBranchesTree, null);
        }

        /// <summary>
        /// A date filter change reruns the full fill with both the old and new filters; the
        /// returned flag from FillView is passed straight back to the filters panel.
        /// </summary>
        bool FiltersPanel.IFilterableView.ApplyDateFilter(
            DateFilter oldFilter, DateFilter newFilter)
        {
            return mFillBranchesView.FillView(mBranchesTree,
                mProgressControls,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                null,
                mViewModePanel.ViewMode,
                mShowHiddenBranchesButton.IsChecked == true,
                null,
                oldFilter,
                newFilter);
        }

        /// <summary>
        /// Called by FillBranchesView when there are rows to show; the diff viewer, which was given
        /// the tree, goes back into the content border.
        /// </summary>
        void FillBranchesView.IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mEmbeddedDiffViewer);
        }

        /// <summary>
        /// Called when the query or filters yield nothing to show.
        /// </summary>
        void FillBranchesView.IShowContentView.ShowEmptyStatePanel(
            string explanationText, bool showResetFilterButton)
        {
            // The empty state panel is created on first need and reused afterwards; Dispose
            // handles it still being null.
            if (mEmptyStatePanel == null)
            {
                mEmptyStatePanel = new EmptyStatePanel(
                    ResetFiltersClick,
                    mRepSpec);
            }

            mEmptyStatePanel.SetExplanationText(explanationText);
            mEmptyStatePanel.SetResetFiltersButtonVisibility(showResetFilterButton);

            // Any open embedded diff is hidden before the tree area is swapped out for the empty
            // state.
            mEmbeddedDiffViewer.HideSubview();

            ReplaceContent(mEmptyStatePanel);
        }

        /// <summary>
        /// Lets FillBranchesView read and set the toggle; reads treat an indeterminate (null) state
        /// as unchecked.
        /// </summary>
        bool FillBranchesView.IShowHiddenBranchesButton.IsChecked
        {
            get { return mShowHiddenBranchesButton.IsChecked == true; }
            set { mShowHiddenBranchesButton.IsChecked = value; }
        }

        /// <summary>
        /// Switching between list and tree keeps the current selection by passing every selected
        /// row into SwitchViewMode, then lets the mode panel refresh itself against the tree.
        /// </summary>
        void BranchesViewModePanel.ISwitchViewMode.To(FillBranchesView.ViewMode mode)
        {
            mFillBranchesView.SwitchViewMode(
                mBranchesTree, mode, mBranchesTree.GetAllSelection());

            mViewModePanel.OnViewModeChanged(mBranchesTree.Tree);
        }

        /// <summary>
        /// Same reload as Refresh, but a row is reselected afterwards and the details pane is not
        /// refreshed here.
        /// </summary>
        public void RefreshAndSelect(RepObjectInfo objectToSelect)
        {
            mQueryArea.UpdateQuery();

            mMergeRequestLoader?.Clean();

            List<IPlasticTreeNode> nodesToSelect = new List<IPlasticTreeNode>();

            // objectToSelect must be a BranchInfo or null; any other RepObjectInfo makes the cast
            // throw InvalidCastException.
            if (objectToSelect != null)
            {
                // A bare BranchTreeNode is built only as a key for selection; the tree's equality
                // comparer is what matches it to the real row after the fill.
                nodesToSelect.Add(new BranchTreeNode(
                    null, (BranchInfo)objectToSelect, null));
            }

            mFillBranchesView.InitializeFiltersAndFillView(
                mBranchesTree,
                mProgressControls,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                nodesToSelect,
                mViewModePanel.ViewMode,
                mShowHiddenBranchesButton.IsChecked == true,
                null,
                null,
                null);
        }

        /// <summary>
        /// The filter object comes from the text filter entry, and Clear empties that entry.
        /// </summary>
        Filter IGetFilter.Get()
        {
            return mFilterEntry.GetFilter();
        }

        void IGetFilter.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        /// <summary>
        /// Returns null when nothing is selected; with several rows selected it returns whatever
        /// GetSelectedNode picks.
        /// </summary>
        public BranchInfo GetSelectedBranch()
        {
            return mBranchesTree.GetSelectedNode()?.BranchInfo;
        }

        /// <summary>
        /// Supplies the raw text currently in the query panel.
        /// </summary>
        string IGetQueryText.Get()
        {
            return mQueryArea.QueryValue;
        }

        public int GetSelectedBranchesCount()
        {
            return mBranchesTree.GetSelectedRowsCount();
        }

        /// <summary>
        /// Derived from the toggle rather than from each branch: when hidden branches are being
        /// shown the whole selection is reported as hidden, otherwise as visible.
        /// </summary>
        public BranchSelectionHiddenState GetSelectedBranchesHiddenState()
        {
            return mShowHiddenBranchesButton.IsChecked == true ?
                BranchSelectionHiddenState.AllHidden : BranchSelectionHiddenState.AllVisible;
        }

        /// <summary>
        /// The two null arguments leave any optional switch behaviour to BranchOperations'
        /// defaults.
        /// </summary>
        public void SwitchToBranch()
        {
            mBranchOperations.SwitchToBranch(
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree),
                null,
                null);
        }

        /// <summary>
        /// async void is used for a UI command, so every exception, including those from the
        /// awaited dialog, is caught here; otherwise it would escape to the dispatcher.
        /// </summary>
        public async void CreateBranch()
        {
            try
            {
                // The dialog is seeded with the selected repository and branch; the
                // temporary-workspace flag is negated and passed as its boolean option.
                BranchCreationData createBranchData = await CreateBranchDialog.
                    CreateBranchFromLastParentBranchChangesetAsync(
                        GlobalConfig.Instance,
                        BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                        BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree),
                        mWindow,
                        !mWkInfo.IsTemporary,
                        null);

                // BranchOperations receives the dialog result as is, including a cancelled result.
                mBranchOperations.CreateBranch(createBranchData, null, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Unlike CreateBranch, this refetches the branch from the server by GUID before opening
        /// the dialog, so the dialog sees current data rather than the row's cached copy.
        /// </summary>
        public void CreateTopLevelBranch()
        {
            RepositorySpec repSpec = BranchesTreeSelection.
                GetSelectedRepository(mBranchesTree);

            BranchInfo cachedBranch = BranchesTreeSelection.
                GetSelectedBranchInfo(mBranchesTree);

            BranchInfo resolvedBranch = null;

            // The first delegate does the server call; the second checks waiter.Exception and only
            // continues on success.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                delegate
                {
                    // cachedBranch is assumed non-null here; with no branch selected this line
                    // throws and the error surfaces through waiter.Exception.
                    resolvedBranch = Plastic.API.GetBranchInfo(repSpec, cachedBranch.GUID);
                },
                async delegate
                {
                    try
                    {
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.HandleException(waiter.Exception);
                            return;
                        }

                        BranchCreationData createBranchData = await CreateBranchDialog.
                            CreateTopLevelBranchAsync(
                            GlobalConfig.Instance,
                            repSpec,
                            resolvedBranch,
                            mWindow,
                            !mWkInfo.IsTemporary);

                        mBranchOperations.CreateBranch(createBranchData, null, null);
                    }
                    catch (Exception ex)
                    {
                        ExceptionsHandler.HandleException(ex);
                    }
                });
        }

        /// <summary>
        /// Merge and cherry-pick take the selected repository and branch directly; validation and
        /// prompts are left to BranchOperations.
        /// </summary>
        public void MergeBranch()
        {
            mBranchOperations.MergeBranch(
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree));
        }

        public void CherrypickBranch()
        {
            mBranchOperations.CherrypickBranch(
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree));
        }

        /// <summary>
        /// The destination branch is asked for first; the awaited result is passed as the third
        /// argument of MergeToBranch.
        /// </summary>
        public async void MergeToBranch()
        {
            try
            {
                RepositorySpec repSpec = BranchesTreeSelection.
                    GetSelectedRepository(mBranchesTree);

                mBranchOperations.MergeToBranch(
                    repSpec,
                    BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree),
                    await MergeToDestinationBranch.GetAsync(
                        repSpec, mWindow, mGuiHelpEvents));
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Replication commands pass the REST API, the window and the workspace view so
        /// ReplicationOperations can show its own dialogs and refresh the workspace afterwards.
        /// </summary>
        public void PullBranch()
        {
            ReplicationOperations.PullBranch(
                mRestApi,
                mWindow,
                mWindow.WorkspacePanel.WorkspaceView,
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree),
                mGuiHelpEvents);
        }

        /// <summary>
        /// Pulling a remote branch needs only the repository; the remote branch is picked later in
        /// ReplicationOperations.
        /// </summary>
        public void PullRemoteBranch()
        {
            ReplicationOperations.PullRemoteBranch(
                mRestApi,
                mWindow,
                mWindow.WorkspacePanel.WorkspaceView,
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                mGuiHelpEvents);
        }

        public void PushBranch()
        {
            ReplicationOperations.PushBranch(
                mRestApi,
                mWindow,
                mWindow.WorkspacePanel.WorkspaceView,
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree),
                mGuiHelpEvents);
        }

        /// <summary>
        /// Git sync works on the whole repository, so no branch is passed, only the updaters it can
        /// notify.
        /// </summary>
        public void SyncWithGit()
        {
            ReplicationOperations.SyncWithGit(
                mWindow,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree));
        }

        /// <summary>
        /// Used by the diff menu entry and by a double tap on a single row; the branch is refetched
        /// by GUID so the diff window gets current data.
        /// </summary>
        public void DiffBranch()
        {
            RepositorySpec repSpec = BranchesTreeSelection.
                GetSelectedRepository(mBranchesTree);

            BranchInfo cachedBranch = BranchesTreeSelection.
                GetSelectedBranchInfo(mBranchesTree);

            BranchInfo resolvedBranch = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                delegate
                {
                    resolvedBranch = Plastic.API.GetBranchInfo(repSpec, cachedBranch.GUID);
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    // The workspace view is passed for several roles, and the diff parameters
                    // carry the three change updaters so the diff window can keep workspace state
                    // in sync.
                    DiffWindowParameters diffParams = DiffWindowParametersBuilder.Build(
                        mWkInfo,
                        repSpec,
                        mWindow.WorkspacePanel.WorkspaceView,
                        mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                        mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                        mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                        mWindow.WorkspacePanel.WorkspaceView,
                        resolvedBranch);

                    DiffWindow.Diff(
                        diffParams,
                        mWindow.WorkspacePanel.WorkspaceView,
                        null);
                });
        }

        /// <summary>
        /// Selection is read before the branch picker opens, so the diff uses the branch that was
        /// selected when the command started even if the user clicks elsewhere meanwhile.
        /// </summary>
        public async void DiffWithAnotherBranch()
        {
            try
            {
                RepositorySpec repSpec = BranchesTreeSelection.
                    GetSelectedRepository(mBranchesTree);

                // The picker's query lists every branch of the selected repository; for example, a
                // repository spec rendering as "repo@server" yields "find branch on repository
                // 'repo@server'".
                string query = string.Format(
                    "find branch on repository '{0}'", repSpec);

                BranchInfo cachedSelectedBranch = BranchesTreeSelection.
                    GetSelectedBranchInfo(mBranchesTree);

                BranchInfo targetBranch = await BranchesExplorerDialog.
                    AskForBranchAsync(mWindow, query, mGuiHelpEvents);

                // A null result means the picker was dismissed, and nothing else happens.
                if (targetBranch == null)
                    return;

                BranchInfo resolvedSelectedBranch = null;

                IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
                // Only the source branch is refetched; the target comes straight from the picker.
                waiter.Execute(
                    delegate
                    {
                        resolvedSelectedBranch = Plastic.API.GetBranchInfo(repSpec, cachedSelectedBranch.GUID);
                    },
                    delegate
                    {
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.HandleException(waiter.Exception);
                            return;
                        }

                        DiffWindow.DiffBranches(
                            mWkInfo,
                            repSpec,
                            mWindow.WorkspacePanel.WorkspaceView,
                            mWindow.WorkspacePanel.WorkspaceView,
                            mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                            mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                            mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                            mWindow.WorkspacePanel.WorkspaceView,
                            mProgressControls,
                            resolvedSelectedBranch,
                            targetBranch);
                    });
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Opens a changesets view scoped to the selected branch; the string names this view as the
        /// caller, and the view itself is passed as the one to refresh.
        /// </summary>
        public void ViewChangesets()
        {
            DynamicViewHandler.ShowChangesetsDynamicView(
                mWkInfo,
                mWindow,
                mSwitcher,
                mMergeViewLauncher,
                this,
                "BranchesView",
                BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree),
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                mGuiHelpEvents,
                mOpenedCodeReviewWindows,
                mMergeRequestWindowLauncher,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceModeNotificationUpdater,
                mNotifyStatusBar);
        }

        /// <summary>
        /// The rename dialog returns rename data that is forwarded to BranchOperations; dialog and
        /// rename errors share one handler.
        /// </summary>
        public async void RenameBranch()
        {
            try
            {
                BranchRenameData data = await RenameBranchDialog.RenameBranchAsync(
                    mWindow,
                    BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                    BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree));

                mBranchOperations.RenameBranch(data);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The same command hides or unhides depending on the toggle: with hidden branches shown,
        /// the selection is unhidden, otherwise it is hidden.
        /// </summary>
        public void HideUnhideBranch()
        {
            // Branches and repositories come from two separate selection queries over the same
            // tree.
            IList<BranchInfo> branchesToHideUnhide =
                BranchesTreeSelection.GetSelectedBranchInfos(mBranchesTree);

            if (mShowHiddenBranchesButton.IsChecked == true)
            {
                mBranchOperations.UnhideBranch(
                    BranchesTreeSelection.GetSelectedRepositories(mBranchesTree),
                    branchesToHideUnhide);

                return;
            }

            mBranchOperations.HideBranch(
                BranchesTreeSelection.GetSelectedRepositories(mBranchesTree),
                branchesToHideUnhide,
                false,
                null);
        }

        /// <summary>
        /// Deletion only proceeds after the confirmation dialog returns true.
        /// </summary>
        public async void DeleteBranch()
        {
            try
            {
                IList<BranchInfo> branchesToDelete =
                    BranchesTreeSelection.GetSelectedBranchInfos(mBranchesTree);

                if (!await DeleteBranchDialog.UserConfirmsDelete(mWindow, branchesToDelete))
                    return;

                // The last argument is true only while the hidden-branches toggle is explicitly
                // unchecked.
                mBranchOperations.DeleteBranch(
                    BranchesTreeSelection.GetSelectedRepositories(mBranchesTree),
                    branchesToDelete,
                    DeleteBranchOptions.None,
                    mShowHiddenBranchesButton.IsChecked == false);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void CreateCodeReview()
        {
            mBranchOperations.CreateReview(
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree),
                mMergeRequestWindowLauncher);
        }

        /// <summary>
        /// Returns silently when the selection yields no repository or branch, and again when the
        /// dialog returns null.
        /// </summary>
        public async void CreateMergeRequest()
        {
            try
            {
                RepositorySpec repSpec = BranchesTreeSelection.
                    GetSelectedRepository(mBranchesTree);

                BranchInfo sourceBranch = BranchesTreeSelection.
                    GetSelectedBranchInfo(mBranchesTree);

                if (repSpec == null || sourceBranch == null)
                    return;

                MergeRequestCreationData data = await CreateMergeRequestDialog
                    .CreateMergeRequestAsync(
                        mWindow,
                        mWkInfo,
                        repSpec,
                        sourceBranch,
                        mWindow.WorkspacePanel.WorkspaceView,
                        mGuiHelpEvents,
                        mMergeRequestWindowLauncher);

                if (data == null)
                    return;

                mBranchOperations.CreateMergeRequest(
                    repSpec,
                    data,
                    mMergeRequestWindowLauncher);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The permissions dialog is given the selected repository and its server together with the
        /// selected branch.
        /// </summary>
        public void ViewPermissions()
        {
            RepositorySpec repSpec = BranchesTreeSelection.GetSelectedRepository(mBranchesTree);
            PermissionsDialog.ShowPermissions(
                repSpec,
                BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree),
                repSpec.Server,
                mGuiHelpEvents,
                mWindow,
                new Ui.PlasticGuiMessage(mWindow));
        }

        /// <summary>
        /// A null selected branch makes the check false at once; otherwise the selection count and
        /// selected repository are compared by ShowInBranchExplorerMenuUpdater against this view's
        /// repository spec.
        /// </summary>
        public bool CanShowInBranchExplorer()
        {
            if (GetSelectedBranch() == null)
                return false;

            return ShowInBranchExplorerMenuUpdater.CanShowInBranchExplorer(
                GetSelectedBranchesCount(),
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                mRepSpec);
        }

        public void ShowInBranchExplorer()
        {
            BranchInfo branchInfo = GetSelectedBranch();
            if (branchInfo == null)
                return;

            mWindow.WorkspacePanel.WorkspaceView.ShowBranchExplorerView(branchInfo);
        }

        /// <summary>
        /// True only in tree mode; menus use it to offer expand and collapse.
        /// </summary>
        public bool IsDisplayedAsTree()
        {
            return mViewModePanel.ViewMode == FillBranchesView.ViewMode.Tree;
        }

        /// <summary>
        /// Expansion is posted to the dispatcher rather than run inline, so it happens after the
        /// current UI work such as the menu handling that triggered it.
        /// </summary>
        public void ExpandAll()
        {
            PlasticDispatcher.Post(() => mBranchesTree.ExpandAll());
        }

        public void CollapseAll()
        {
            PlasticDispatcher.Post(() => mBranchesTree.CollapseAll());
        }

        /// <summary>
        /// Called when the workspace's working branch changes: FillBranchesView records it for row
        /// rendering, the filter configuration is reloaded, the branch filter popup (when present)
        /// is given the new branch, and the rows already on screen are redrawn.
        /// </summary>
        internal void SetWorkingObject(BranchInfo branchInfo)
        {
            mFillBranchesView.UpdateWorkingObject(branchInfo, mWkInfo);

            mFiltersPanel.LoadConfiguration();
            mFiltersPanel.BranchFilterButtonPanel?.FilterPopup
                .UpdateCurrentModel(BranchFilterModel.ToModel(branchInfo));

            RedrawRealizedRows(mBranchesTree.Tree, branchInfo);
        }

        /// <summary>
        /// Runs the tool once per selected branch, in selection order, and stops at the first run
        /// that returns false.
        /// </summary>
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            IList<BranchInfo> branchNodes = BranchesTreeSelection.
                GetSelectedBranchInfos(mBranchesTree);
            IList<RepositorySpec> repSpecs = BranchesTreeSelection.
                GetSelectedRepositories(mBranchesTree);

            // The branch and repository lists are read in parallel by index, so both selection
            // queries must return the same count and order.
            for (int i = 0; i < branchNodes.Count; i++)
            {
                if (!LaunchExternalToolOperation.Run(
                    tool,
                    ExternalToolsObjectNameBuilder.GetObjectName(branchNodes[i]),
                    repSpecs[i].ToString(),
                    mWkInfo.ClientPath))
                {
                    return;
                }
            }
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.Branch;
        }

        /// <summary>
        /// Order matters: settings are saved while the split views still exist, handlers are
        /// detached, and mbIsDisposed is set before children are disposed so a merge request
        /// callback already queued on the dispatcher exits early.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Stores whether the details pane is open and its size under the same key the
            // constructor reads.
            DetailsViewSettings.SaveDetailsViewSettings(
                PlasticGuiConfig.GetConfigFile(),
                "BranchesView",
                new DetailsViewSettings.Data(
                    mDetailsViewSplitView.IsSubViewVisible(),
                    mDetailsViewSplitView.GetSubviewSizePercent()));

            // The embedded diff height goes to the shared GUI configuration, which is then written
            // out; the constructor reads it back when building the diff viewer.
            PlasticGuiConfig.Get().Configuration.EmbeddedBranchesViewDiffsHeightPercent =
                mEmbeddedDiffViewer.GetSubviewSizePercent();
            PlasticGuiConfig.Get().Save();

            // Each Set call made in BuildComponents and the constructor has a matching Unset here,
            // passing the same handler method.
            mEventExceptionsCatcher.UnsetClickEvent(
                mShowHiddenBranchesButton, ShowHiddenBranchesButton_Click);
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mShowHiddenBranchesButton, ShowHiddenBranchesButton_CheckedChanged);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDetailsToggleButton, DetailsToggleButton_Click);
            mEventExceptionsCatcher.UnsetRowExpandingEvent(
                mBranchesTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.UnsetRowExpandedEvent(
                mBranchesTree.Source, Tree_RowExpanded);
            mEventExceptionsCatcher.UnsetRowCollapsingEvent(
                mBranchesTree.Source, Tree_RowCollapsing);
            mEventExceptionsCatcher.RemoveHandler(
                mBranchesTree.Tree, ContextRequestedEvent, BranchesTable_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mBranchesTree.Tree, BranchesTable_KeyDown);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mBranchesTree.Tree, BranchesTable_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mBranchesTree.Tree.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetPropertyChangedEvent(this, BranchesView_PropertyChanged);

            // Unsubscribed from the loader because the loader can outlive this view.
            if (mMergeRequestLoader != null)
                mMergeRequestLoader.MergeRequestsLoaded -= MergeRequestsLoadFinished;

            mbIsDisposed = true;

            mMergeRequestTooltipPopup?.Dispose();
            mFilterEntry.Dispose();
            mBranchesViewMenu.Dispose();
            mQueryArea.Dispose();
            mHelpPanel.Dispose();
            mDetailsView.Dispose();
            mBranchesTree.Dispose();
            mFiltersPanel.Dispose();
            mEmptyStatePanel?.Dispose();
            mViewModePanel.Dispose();
            mEmbeddedDiffViewer.Dispose();
        }

        /// <summary>
        /// Opens the details pane the first time the view is laid out, when the toggle says it
        /// should be open.
        /// </summary>
        void BranchesView_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != BoundsProperty)
                return;

            // Only the change away from an empty or non-Rect old bounds passes; for example,
            // bounds going from an empty Rect to 800x600 continue, while a resize from 800x600 to
            // 900x600 returns here.
            if (e.OldValue is Rect && !((Rect)e.OldValue).IsEmpty())
                return;

            // The split view cannot show its subview properly before it has a size, so the saved
            // open state is applied at this point.
            if (mDetailsToggleButton.IsChecked.Value &&
                !mDetailsViewSplitView.IsSubViewVisible())
                ShowDetailsView();
        }

        /// <summary>
        /// By the time Click fires, the toggle has already flipped; FillView is given the negation
        /// of that state and the raw state, and if it reports false the toggle is flipped back to
        /// its previous state.
        /// </summary>
        void ShowHiddenBranchesButton_Click(object sender, EventArgs e)
        {
            // Feature-use tracking is recorded before the fill, whether or not the fill succeeds.
            TrackFeatureUseEvent.For(
                BranchesTreeSelection.GetSelectedRepository(mBranchesTree),
                "toggle show hidden branches");

            if (mFillBranchesView.FillView(
                mBranchesTree,
                mProgressControls,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                null,
                mViewModePanel.ViewMode,
                mShowHiddenBranchesButton.IsChecked == false,
                mShowHiddenBranchesButton.IsChecked,
                null,
                null))
                return;

            mShowHiddenBranchesButton.IsChecked =
                !mShowHiddenBranchesButton.IsChecked;
        }

        /// <summary>
        /// Keeps the icon and tooltip in step with the toggle on every check change, including
        /// changes made in code by the click handler or FillBranchesView.
        /// </summary>
        void ShowHiddenBranchesButton_CheckedChanged(object sender, EventArgs e)
        {
            mShowHiddenBranchesImage.Source = mShowHiddenBranchesButton.IsChecked == true ?
                PlasticImages.GetImage(PlasticImages.Name.ShowHiddenBranchesOn, ThemeBrushes.Name.Monochrome) :
                PlasticImages.GetImage(PlasticImages.Name.ShowHiddenBranchesOff, ThemeBrushes.Name.Background);

            ToolTip.SetTip(mShowHiddenBranchesButton, mShowHiddenBranchesButton.IsChecked == true ?
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowingHiddenBranches) :
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowHiddenBranches));
        }

        /// <summary>
        /// Shows or hides the query panel.
        /// </summary>
        void AdvancedButton_Click(object sender, EventArgs e)
        {
            mQueryArea.ChangeVisibility();
        }

        /// <summary>
        /// Only user clicks report to GuiHelp; refreshes from menus or code call Refresh directly
        /// and skip this.
        /// </summary>
        void RefreshButton_Click(object sender, EventArgs e)
        {
            mGuiHelp.NotifyPossibleFrustration(
                ViewType.BranchesView, "refresh", DateTime.UtcNow);
            Refresh();
        }

        /// <summary>
        /// Help content is chosen from the unfiltered row count, the filter text and the current
        /// query.
        /// </summary>
        void HelpButton_Click(object sender, EventArgs args)
        {
            ShowHelp.ForQueryView(
                mWkInfo,
                mGuiHelp,
                ViewType.BranchesView,
                mFillBranchesView.GetUnfilteredCount(),
                mFilterEntry.GetText(),
                mQueryArea.QueryValue,
                mHelpPanel,
                true);
        }

        /// <summary>
        /// Opening the pane also loads details for the current selection; closing it also hides the
        /// embedded diff and clears the pane.
        /// </summary>
        void DetailsToggleButton_Click(object sender, EventArgs args)
        {
            if (mDetailsToggleButton.IsChecked.Value)
            {
                ShowDetailsView();
            }
            else
                HideDetailsView();
        }

        /// <summary>
        /// ProcessDataGridEvent decides whether the tap landed on a row before calling back.
        /// </summary>
        void BranchesTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mBranchesTree.Tree, OnBranchesTableDoubleTapped, args);
        }

        void BranchesTable_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mBranchesTree.Tree, mBranchesViewMenu, (Control)sender, e);
        }

        /// <summary>
        /// The event is marked handled only when the menu matched the key to one of its commands.
        /// </summary>
        void BranchesTable_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            keyEvent.Handled = mBranchesViewMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// Every selection change only restarts the delayed runner; the actual details update
        /// happens in DelayedSelectionChanged.
        /// </summary>
        void Selection_SelectionChanged(
            object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            mLog.Debug("BranchesView.Selection_SelectionChanged invoked");
            mDelayedActionRunner.Run();
        }

        /// <summary>
        /// Marshals to the UI dispatcher before touching the tree, and exits when the view was
        /// disposed before the queued call ran.
        /// </summary>
        void MergeRequestsLoadFinished()
        {
            PlasticDispatcher.InvokeAsync(() =>
            {
                if (mbIsDisposed)
                    return;

                // Without a tooltip popup, no hover handler is attached to the refreshed cells.
                Action<Control> attachHover = mMergeRequestTooltipPopup != null ?
                    mMergeRequestTooltipPopup.AttachHover : null;

                // Only rows currently realized are updated; others pick up merge request data when
                // their cells are rendered.
                BranchesViewTreeDefinition.UpdateMergeRequestCellsForRealizedElements(
                    mBranchesTree.Tree,
                    mMergeRequestLoader,
                    attachHover);
            });
        }

        /// <summary>
        /// User expansions are recorded in the cache so a later fill can restore them; expansions
        /// caused by the fill itself are skipped so they do not overwrite that record.
        /// </summary>
        void Tree_RowExpanding(object sender, RowEventArgs e)
        {
            if (mFillBranchesView.IsUpdating)
                return;

            mExpandedNodesCache.ExpandNode(((HierarchicalRow<IPlasticTreeNode>)e.Row).Model);
        }

        /// <summary>
        /// Passes the expanded row to ExpandOrCollapseRecursive, except while the tree is updating
        /// or collapsing or FillBranchesView is filling.
        /// </summary>
        void Tree_RowExpanded(object sender, RowEventArgs e)
        {
            if (mBranchesTree.IsUpdatingOrCollapsing || mFillBranchesView.IsUpdating)
                return;

            mBranchesTree.ExpandOrCollapseRecursive((HierarchicalRow<IPlasticTreeNode>) e.Row);
        }

        /// <summary>
        /// Mirrors Tree_RowExpanding: user collapses are removed from the cache, fill-time
        /// collapses are ignored.
        /// </summary>
        void Tree_RowCollapsing(object sender, RowEventArgs e)
        {
            if (mFillBranchesView.IsUpdating)
                return;

            mExpandedNodesCache.CollapseNode(((HierarchicalRow<IPlasticTreeNode>)e.Row).Model);
        }

        /// <summary>
        /// Runs via the delayed runner, so failures are handled here instead of propagating into
        /// it; with the details pane closed, nothing is loaded.
        /// </summary>
        void DelayedSelectionChanged()
        {
            try
            {
                if (mDetailsToggleButton.IsChecked.Value)
                    UpdateDetailsViewInfo();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Diffing on double tap is limited to a single selected row; multi-row taps do nothing.
        /// </summary>
        void OnBranchesTableDoubleTapped()
        {
            if (GetSelectedBranchesCount() != 1)
                return;

            DiffBranch();
        }

        /// <summary>
        /// Zero or several selected rows clear the details pane instead of showing one branch.
        /// </summary>
        void UpdateDetailsViewInfo()
        {
            if (GetSelectedBranchesCount() != 1)
            {
                mDetailsView.Clear();
                return;
            }

            RepositorySpec repSpec = BranchesTreeSelection.GetSelectedRepository(mBranchesTree);

            BranchInfo cachedBranch = BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree);

            BranchInfo resolvedBranch = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                delegate
                {
                    // The branch is refetched by GUID so the pane shows current data rather than
                    // the row's cached copy.
                    resolvedBranch = Plastic.API.GetBranchInfo(repSpec, cachedBranch.GUID);
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    // Drops a stale result: if the user selected branch A, then B before A's fetch
                    // finished, A's result arrives while B is selected and is discarded here.
                    if (!Equals(BranchesTreeSelection.GetSelectedBranchInfo(mBranchesTree), cachedBranch))
                        return;

                    mDetailsView.UpdateSelectedObject(repSpec, resolvedBranch);
                });
        }

        /// <summary>
        /// Showing the pane immediately loads the current selection rather than waiting for the
        /// next selection change.
        /// </summary>
        void ShowDetailsView()
        {
            mDetailsViewSplitView.ShowSubview();

            DelayedSelectionChanged();
        }

        void HideDetailsView()
        {
            mDetailsViewSplitView.HideSubview();
            mEmbeddedDiffViewer.HideSubview();
            mDetailsView.Clear();
        }

        /// <summary>
        /// Clears the stored filters and restores the starting query: the hidden-branches query
        /// when the toggle is on, plain "find branch" otherwise; the stored query for this view
        /// type is reset, then the view reloads.
        /// </summary>
        void ResetFiltersClick()
        {
            mFillBranchesView.ResetFilters(mWkInfo);

            string beginningQuery = mShowHiddenBranchesButton.IsChecked == true ?
                QueryConstants.BuildHiddenBranchesQuery() :
                "find branch";

            // The beginning query is updated as well as the loaded query, so both agree on the
            // starting text.
            mQueryArea.UpdateBeginningQuery(beginningQuery);

            mQueryArea.LoadQuery(beginningQuery);

            ViewQueryStorer.Get(mWkInfo).Reset(ViewType.BranchesView);

            Refresh();
        }

        /// <summary>
        /// Before the tree has a rows presenter there are no realized rows to redraw, so nothing is
        /// done.
        /// </summary>
        static void RedrawRealizedRows(
            TreeDataGrid tree, BranchInfo workingNode)
        {
            if (tree.RowsPresenter == null)
                return;

            BranchesViewTreeDefinition.UpdateFontWeightsForRealizedElements(
                tree, 0, workingNode);
        }

        /// <summary>
        /// Reassigning the same child is skipped, so the control is not detached and reattached on
        /// every fill.
        /// </summary>
        void ReplaceContent(Control content)
        {
            if (mContentArea.Child == content)
                return;

            mContentArea.Child = content;
        }

        /// <summary>
        /// Builds the whole control tree. The resulting nesting is a DockPanel holding the help
        /// panel and a grid of toolbar, query panel, separator and split view; the split view holds
        /// the progress overlay around the content border, with the details view as its subview.
        /// </summary>
        void BuildComponents(
            ExpandedNodesCache expandedNodesCache,
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            NotifyStatusBar notifyStatusBar,
            DetailsViewSettings.Data detailsViewSettings,
            FillBranchesView fillBranchesView,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            AsyncMergeRequestLoader mergeRequestLoader,
            out EmbeddedDiffViewer embeddedDiffViewer,
            out PlasticTree<BranchTreeNode> branchesTree,
            out BranchesViewModePanel viewModePanel,
            out Button refreshButton,
            out FiltersPanel filtersPanel,
            out ToggleButton showHiddenBranchesButton,
            out Image showHiddenBranchesImage,
            out Button advancedButton,
            out ToggleButton detailsToggleButton,
            out FilterEntry filterEntry,
            out Button helpButton,
            out QueryPanel queryArea,
            out Border contentArea,
            out PlasticSplitView detailsViewSplitView,
            out DetailsView detailsView,
            out HelpPanel helpPanel,
            out IProgressControls progressControls)
        {
            // The tree takes columns, a cell renderer, search and expand functions, a row equality
            // comparer and column comparers; selection is multiple, the "no branches found" text
            // is shown when empty, and FillBranchesView decides between content and empty state.
            branchesTree = new PlasticTree<BranchTreeNode>(
            BranchesViewTreeDefinition.BuildColumns(mMergeRequestLoader != null),
            BranchesViewTreeDefinition.BuildCellRenderFunction(
                fillBranchesView.GetWorkingBranch,
                () => mViewModePanel.ViewMode,
                () => mShowHiddenBranchesButton.IsChecked == true,
                mMergeRequestLoader),
            BranchesViewTreeDefinition.BuildSearchValueFunction(() => mViewModePanel.ViewMode),
            BranchesViewTreeDefinition.BuildExpandFunction(expandedNodesCache),
            null,
            null,
            new BranchesViewTreeDefinition.EqualityComparer(),
            BranchesViewTreeDefinition.BuildColumnComparers(),
            SelectionType.Multiple,
            PlasticLocalization.GetString(PlasticLocalization.Name.NoBranchesFound),
            true,
            "BranchesTable",
            new Thickness(0),
            fillBranchesView.ShowContentOrEmptyState);

            // Row events are attached to the tree's source model, while input and context events
            // are attached to the tree control; Dispose detaches each from the same object.
            mEventExceptionsCatcher.SetRowExpandingEvent(branchesTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.SetRowExpandedEvent(branchesTree.Source, Tree_RowExpanded);
            mEventExceptionsCatcher.SetRowCollapsingEvent(branchesTree.Source, Tree_RowCollapsing);
            mEventExceptionsCatcher.AddHandler(branchesTree.Tree, ContextRequestedEvent, BranchesTable_ContextRequested);
            mEventExceptionsCatcher.SetKeyDownEvent(branchesTree.Tree, BranchesTable_KeyDown);
            mEventExceptionsCatcher.SetDoubleTappedEvent(branchesTree.Tree, BranchesTable_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(branchesTree.Tree.RowSelection, Selection_SelectionChanged);

            Control buttonsArea = CreateButtonsArea(
                repSpec,
                wkInfo,
                branchesTree,
                detailsViewSettings.IsOpened,
                out viewModePanel,
                out refreshButton,
                out filtersPanel,
                out showHiddenBranchesButton,
                out showHiddenBranchesImage,
                out advancedButton,
                out detailsToggleButton,
                out filterEntry,
                out helpButton);

            // The query panel starts from "find branch" as its beginning query; ResetFiltersClick
            // may replace it later.
            queryArea = new QueryPanel(
                wkInfo, this, ViewType.BranchesView, "find branch");

            // The diff viewer is given the tree control and restores its saved diff height
            // percent, with DIFF_VIEWER_MIN_HEIGHT as its minimum.
            embeddedDiffViewer = new EmbeddedDiffViewer(
                repSpec,
                wkInfo,
                window,
                branchesTree.Tree,
                (float)PlasticGuiConfig.Get().Configuration.EmbeddedBranchesViewDiffsHeightPercent,
                DIFF_VIEWER_MIN_HEIGHT);

            // The content border initially shows the diff viewer; ReplaceContent later swaps it
            // with the empty state panel and back.
            contentArea = ControlBuilder.Borders.CreateBorder(embeddedDiffViewer, new Thickness(0));
            contentArea.Background = Brushes.Transparent;

            // The overlay progress control wraps the content border, and the split view wraps the
            // overlay, so progress covers the branches area but not the details pane.
            OverlayProgressControl overlayProgressControl = new OverlayProgressControl(contentArea);
            detailsViewSplitView = new PlasticSplitView(overlayProgressControl);

            // The progress controls receive the status bar, the overlay and the toolbar controls
            // together.
            progressControls = new ProgressControlsForViews(
                notifyStatusBar, overlayProgressControl,
                refreshButton, showHiddenBranchesButton,
                advancedButton, helpButton, filtersPanel, queryArea);

            // The details view is built with the diff viewer's inner DiffViewer, the workspace
            // view in several roles, and the shared progress controls.
            detailsView = DetailsView.Build(
                repSpec,
                wkInfo,
                embeddedDiffViewer.DiffViewer,
                     this,
                     notifyStatusBar,
                     window.WorkspacePanel.WorkspaceView,
                     window.WorkspacePanel.WorkspaceView,
                     window.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                     window.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                     window.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                     window.WorkspacePanel.WorkspaceView,
                     embeddedDiffViewer,
                     window,
                     mGuiHelpEvents,
                     progressControls,
                     "embedded diff from branches",
                     mergeRequestWindowLauncher,
                     mergeRequestLoader,
                     false);

            // Links the diff viewer back to the details view, since the details view was created
            // after it.
            embeddedDiffViewer.SetDetailsView(detailsView);

            // The details pane gets its saved width percent and the DetailsView minimum width.
            detailsViewSplitView.SetSubview(
                detailsView, detailsViewSettings.WidthPercent,
                DetailsView.MIN_WIDTH, -1);

            helpPanel = HelpPanel.BuildForPlastic(
                ViewType.BranchesView,
                BuildHelpActions(queryArea),
                PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedSearchTip));
            // Docking the help panel to the bottom before adding it first lets the branches grid,
            // added last, fill the remaining space of the DockPanel.
            DockPanel.SetDock(helpPanel, Dock.Bottom);

            Control branchesView = CreateBranchesView(
                buttonsArea,
                queryArea,
                detailsViewSplitView);

            MainView = new DockPanel
            {
                Children =
                {
                    helpPanel,
                    branchesView
                }
            };
        }

        /// <summary>
        /// Lays the toolbar out in three columns: refresh and filters on the left, the view mode
        /// switch centred in the stretching middle column, and the other buttons on the right.
        /// </summary>
        Control CreateButtonsArea(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            PlasticTree<BranchTreeNode> branchesTree,
            bool isDetailsViewOpened,
            out BranchesViewModePanel viewModePanel,
            out Button refreshButton,
            out FiltersPanel filtersPanel,
            out ToggleButton showHiddenBranchesButton,
            out Image showHiddenBranchesImage,
            out Button advancedButton,
            out ToggleButton detailsToggleButton,
            out FilterEntry filterEntry,
            out Button helpButton)
        {
            Grid buttonsPanel = new Grid { Margin = new Thickness(5) };

            // The refresh tooltip appends the display form of the refresh shortcut, for example
            // "Refresh (F5)" if that is the configured key.
            refreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Refresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.Refresh) +
                    " (" + GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);
            refreshButton.Margin = ControlBuilder.Margin.DefaultRight * 2;
            mEventExceptionsCatcher.SetClickEvent(refreshButton, RefreshButton_Click);

            viewModePanel = new BranchesViewModePanel(this);
            viewModePanel.HorizontalAlignment = HorizontalAlignment.Center;
            // The mode panel is synced with the tree right away, before any fill has run.
            viewModePanel.OnViewModeChanged(branchesTree.Tree);

            filtersPanel = new FiltersPanel(
                wkInfo,
                repSpec,
                PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Branches,
                this);

            StackPanel filtersOptionsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children =
                {
                    refreshButton,
                    filtersPanel,
                },
                HorizontalAlignment = HorizontalAlignment.Left
            };

            Panel rightAlignedButtonsPanel = CreateRightAlignedButtonsPanel(
                branchesTree,
                isDetailsViewOpened,
                out showHiddenBranchesButton,
                out showHiddenBranchesImage,
                out advancedButton,
                out detailsToggleButton,
                out filterEntry,
                out helpButton);

            rightAlignedButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;

            // Auto, star, auto: the side columns take their content width and the middle one takes
            // whatever remains.
            buttonsPanel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            buttonsPanel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            buttonsPanel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));

            Grid.SetColumn(filtersOptionsPanel, 0);
            Grid.SetColumn(viewModePanel, 1);
            Grid.SetColumn(rightAlignedButtonsPanel, 2);

            buttonsPanel.Children.Add(filtersOptionsPanel);
            buttonsPanel.Children.Add(viewModePanel);
            buttonsPanel.Children.Add(rightAlignedButtonsPanel);
            return buttonsPanel;
        }

        /// <summary>
        /// Builds the right-hand toolbar; children are added in the order they appear left to
        /// right.
        /// </summary>
        Panel CreateRightAlignedButtonsPanel(
            IFilterableTable filterableTable,
            bool isDetailsViewOpened,
            out ToggleButton showHiddenBranchesButton,
            out Image showHiddenBranchesImage,
            out Button advancedButton,
            out ToggleButton detailsToggleButton,
            out FilterEntry filterEntry,
            out Button helpButton)
        {
            StackPanel result = new StackPanel { Orientation = Orientation.Horizontal };

            // Show hidden branches
            showHiddenBranchesButton = new ToggleButton();
            showHiddenBranchesImage = ControlBuilder.Buttons.CreateButtonImage(
                PlasticImages.GetImage(PlasticImages.Name.ShowHiddenBranchesOff), 18);
            showHiddenBranchesButton.Content = showHiddenBranchesImage;
            ToolTip.SetTip(showHiddenBranchesButton, PlasticLocalization.GetString(PlasticLocalization.Name.ShowHiddenBranches));
            mEventExceptionsCatcher.SetClickEvent(
                showHiddenBranchesButton, ShowHiddenBranchesButton_Click);
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                showHiddenBranchesButton, ShowHiddenBranchesButton_CheckedChanged);
            showHiddenBranchesButton.Margin = ControlBuilder.Margin.DefaultRight;
            // Advanced Filters
            advancedButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Advanced));
            mEventExceptionsCatcher.SetClickEvent(
                advancedButton, AdvancedButton_Click);
            advancedButton.Margin = ControlBuilder.Margin.DefaultRight;
            // Details
            detailsToggleButton = ControlBuilder.Buttons.CreateToggleButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DetailsButtonLabel));
            // The toggle starts from the saved details setting; the pane itself is opened later by
            // BranchesView_PropertyChanged once the view has a size.
            detailsToggleButton.IsChecked = isDetailsViewOpened;
            mEventExceptionsCatcher.SetClickEvent(
                detailsToggleButton, DetailsToggleButton_Click);
            // Entry filter
            filterEntry = new FilterEntry(filterableTable, this);
            filterEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.FilterBranchesWatermarkText);
            // Help
            helpButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Help),
                PlasticLocalization.GetString(PlasticLocalization.Name.Help),
                18);
            mEventExceptionsCatcher.SetClickEvent(
                helpButton, HelpButton_Click);

            result.Children.Add(showHiddenBranchesButton);
            result.Children.Add(advancedButton);
            result.Children.Add(detailsToggleButton);
            result.Children.Add(filterEntry);
            result.Children.Add(helpButton);

            return result;
        }

        /// <summary>
        /// Stacks toolbar, query panel and separator in auto-sized rows, with the content taking
        /// the remaining star row.
        /// </summary>
        static Control CreateBranchesView(
            Control buttonsArea,
            QueryPanel queryArea,
            Control contentArea)
        {
            Grid result = new Grid();
            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));

            Panel separator = ControlBuilder.Separators.CreateHorizontalSeparator();

            Grid.SetRow(buttonsArea, 0);
            Grid.SetRow(queryArea, 1);
            Grid.SetRow(separator, 2);
            Grid.SetRow(contentArea, 3);

            result.Children.Add(buttonsArea);
            result.Children.Add(queryArea);
            result.Children.Add(separator);
            result.Children.Add(contentArea);
            return result;
        }

        /// <summary>
        /// Maps the help panel's query action to showing the query panel.
        /// </summary>
        static Dictionary<HelpAction, Action> BuildHelpActions(QueryPanel queryArea)
        {
            return new Dictionary<HelpAction, Action>
            {
                { HelpAction.Query, queryArea.Show }
            };
        }

        static readonly ILog mLog = LogManager.GetLogger("BranchesView");

        /// <summary>
        /// Set in Dispose and checked by the dispatcher callback in MergeRequestsLoadFinished.
        /// </summary>
        bool mbIsDisposed;
        /// <summary>
        /// Created lazily by ShowEmptyStatePanel, so it stays null until the first empty result.
        /// </summary>
        EmptyStatePanel mEmptyStatePanel;
        readonly EmbeddedDiffViewer mEmbeddedDiffViewer;
        /// <summary>
        /// Uses the same equality comparer as the tree, so rows from a new fill match the nodes
        /// recorded from earlier fills.
        /// </summary>
        readonly ExpandedNodesCache mExpandedNodesCache =
            new ExpandedNodesCache(new BranchesViewTreeDefinition.EqualityComparer());
        readonly PlasticTree<BranchTreeNode> mBranchesTree;
        readonly Button mRefreshButton;
        readonly FiltersPanel mFiltersPanel;
        readonly Image mShowHiddenBranchesImage;
        readonly Button mAdvancedButton;
        readonly ToggleButton mShowHiddenBranchesButton;
        readonly ToggleButton mDetailsToggleButton;
        readonly FilterEntry mFilterEntry;
        readonly Button mHelpButton;
        readonly QueryPanel mQueryArea;
        readonly Border mContentArea;
        readonly BranchesViewModePanel mViewModePanel;
        readonly PlasticSplitView mDetailsViewSplitView;
        readonly DetailsView mDetailsView;
        readonly HelpPanel mHelpPanel;
        readonly IProgressControls mProgressControls;
        /// <summary>
        /// Null when the view was built without a merge request loader.
        /// </summary>
        readonly BranchesViewMergeRequestTooltipPopup mMergeRequestTooltipPopup;
        readonly BranchesViewMenu mBranchesViewMenu;
        readonly BranchOperations mBranchOperations;
        readonly FillBranchesView mFillBranchesView;
        readonly AsyncMergeRequestLoader mMergeRequestLoader;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly PendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        readonly MergeRequestWindowLauncher mMergeRequestWindowLauncher;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly IPlasticWebRestApi mRestApi;
        readonly DelayedActionRunner mDelayedActionRunner;
        readonly GuiHelp mGuiHelp;
        readonly IViewSwitcher mSwitcher;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly PlasticWindow mWindow;
        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;
        /// <summary>
        /// Every event subscription in this view goes through this instance, and Dispose removes
        /// each one through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        /// <summary>
        /// Passed to the embedded diff viewer as its minimum height.
        /// </summary>
        const int DIFF_VIEWER_MIN_HEIGHT = 400;
    }
}
