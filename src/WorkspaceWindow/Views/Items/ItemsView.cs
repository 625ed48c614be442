/*
 * Hosts the workspace explorer, a tree of workspace items with a button bar, search field, help
 * panel, a details side panel and a locks panel. The constructor builds the controls, then the
 * ExpandedTree model and ItemsViewOperations, and finally calls FillView. FillView loads the tree
 * on a background waiter and fills the grid on completion, guarded by mbIsUpdating so only one
 * load runs at a time. Expanded paths, selection and scroll offset are read from the GUI config
 * per workspace id at startup and written back in Dispose. Every UI event is hooked through
 * mEventExceptionsCatcher and unhooked again in Dispose.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common.Threading;
using Codice.CM.WorkspaceServer.Tree;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.Update;
using PlasticGui.Help.Actions;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Search;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;
using PlasticAvalonia.WorkspaceWindow.Views.Update;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using static PlasticAvalonia.Preferences.PreferencesWindow;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Help;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using Codice.Client.Common.FsNodeReaders;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using Avalonia.Collections;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common.WebApi;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items
{
    internal class ItemsView : OverlappedView, IRefreshableView, IHelpView, IItemsNavigator, IItemsRefreshableView,
        IFocusableView, ItemSearch.IShowSearchResults, MainMenu.IMainMenuActions,
        IDisposable
    {
        /// <summary>
        /// True from the moment FillView starts a load until its completion callback finishes;
        /// while set, further FillView calls are ignored and main-menu actions report as
        /// unavailable.
        /// </summary>
        internal bool IsUpdating
        {
            get { return mbIsUpdating; }
        }

        internal PlasticWindow ParentWindow { get { return mWindow; } }
        internal ItemsViewOperations Operations { get { return mItemsViewOperations; } }
        internal PlasticSplitView SplitView { get { return mDynamicViewSplitView; } }
        internal TreeDataGrid Tree { get { return mItemsTree.Tree; } }
        internal ContextMenu Menu { get { return mItemsViewMenu.Menu; } }
        internal Button UpdateButton { get { return mUpdateButton; } }
        internal GuiHelp GuiHelp { get { return mGuiHelp; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        internal ExpandedTree ExpandedTree { get { return mExpandedTree; } }
        internal ToggleButton DetailsButton { get { return mDetailsToggleButton; } }
        internal ToggleButton LocksButton { get { return mLocksToggleButton; } }
        internal DetailsPanel DetailsPanel { get { return mDetailsPanel; } }
        internal Control EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal PlasticSplitView ContainerSplitView { get { return mContainerSplitView; } }
        internal Panel ContentPanel { get { return mContentPanel; } }
        internal ItemSearch ItemSearch { get { return mItemSearch; } }
        internal TextBox ItemsSearchField { get { return mItemSearch.SearchField; } }

        /// <summary>
        /// The order of steps matters: the expanded-paths cache and lock cache must exist before
        /// BuildComponents, which passes both into the tree definition, and BuildComponents must
        /// run before ItemsViewOperations, which takes mProgressControls and mHelpPanel that it
        /// creates.
        /// </summary>
        internal ItemsView(
            IPlasticWebRestApi restApi,
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            INewChangesInWk newChangesInWk,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            IUpdatePendingChanges updatePendingChanges,
            NotifyStatusBar notifyStatusBar,
            PendingChangesViewCheckedStateManager checkedStateManager,
            IWindowHandler preferencesWindowHandler,
            List<string> pathsToSelect)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mWindow = window;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mGuiHelpEvents = guiHelpEvents;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mNotifyStatusBar = notifyStatusBar;
            mCheckedStateManager = checkedStateManager;

            // Seeds the expanded-paths cache from the paths saved for this workspace id, so the
            // tree's expand-root function can reopen the same folders.
            mExpandedPathsCache = BuildExpandedPathsCache(PlasticGuiConfig.GetConfigFile(), mWkInfo.Id);
            mGuiHelp = GuiHelp.ForPlastic();

            // Selection changes reach DelayedSelectionDidChange through this runner instead of
            // being handled directly in the selection event.
            mDelayedSelectionChangeRunner = new DelayedActionRunner(MAX_SELECTED_PATHS_TO_SAVE,
                DelayedSelectionDidChange);

            mLockStatusCache = new LockStatusCache();

            BuildComponents(PlasticGui.Plastic.API);

            // MainView is assigned inside BuildComponents, so it is set before it is shown here.
            ShowMainView();

            // The callback repaints the item and status columns of realized rows, so lock data
            // arriving later shows without a full refresh.
            mExpandedTree = new ExpandedTree(
                wkInfo,
                mLockStatusCache,
                () =>
                {
                    RedrawColumnInRealizedRows.ForItemsAndStatus(
                        mItemsTree.Tree, mLockStatusCache, wkInfo);
                });

            mItemsViewOperations = new ItemsViewOperations(
                restApi,
                GlobalConfig.Instance,
                wkInfo,
                window,
                switcher,
                mergeViewLauncher,
                this,
                mLockStatusCache,
                mProgressControls,
                guiHelpEvents,
                openedCodeReviewWindows,
                newChangesInWk,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                updatePendingChanges,
                mHelpPanel,
                notifyStatusBar,
                CheckoutOperationSuccessfullyFinished,
                preferencesWindowHandler);

            // The same operations object is passed for all four handler roles the menu needs.
            mItemsViewMenu = new ItemsViewMenu(
                mItemsViewOperations,
                mItemsViewOperations,
                mItemsViewOperations,
                mItemsViewOperations);

            mEventExceptionsCatcher.SetKeyDownEvent(this, ItemsView_KeyDown);

            // Paths passed in by the caller win over the saved selection; the scroll offset always
            // comes from saved settings, so it is applied even when the caller supplies paths.
            FillView(
                pathsToSelect != null ?
                pathsToSelect :
                WorkspaceExplorerSettings.GetSelectedPaths(PlasticGuiConfig.GetConfigFile(), mWkInfo.Id),
                new Vector(
                    WorkspaceExplorerSettings.GetScrollXPosition(PlasticGuiConfig.GetConfigFile(), mWkInfo.Id),
                    WorkspaceExplorerSettings.GetScrollYPosition(PlasticGuiConfig.GetConfigFile(), mWkInfo.Id)));
        }

        /// <summary>
        /// Polls the update flag every 50 ms until FillView's completion callback clears it; it
        /// returns at once if no load is running.
        /// </summary>
        internal async System.Threading.Tasks.Task WaitForViewToLoadAsync()
        {
            while (mbIsUpdating)
            {
                await System.Threading.Tasks.Task.Delay(MAX_SELECTED_PATHS_TO_SAVE);
            }
        }

        /// <summary>
        /// Actions not listed in the switch are ignored.
        /// </summary>
        void MainMenu.IMainMenuActions.PerformAction(MainMenuAction action)
        {
            switch(action)
            {
                case MainMenuAction.Checkin: CheckinAction(); break;
                case MainMenuAction.Refresh: RefreshAction(); break;
                case MainMenuAction.NewFile: NewFileAction(); break;
                case MainMenuAction.NewDirectory: NewDirectoryAction(); break;
                case MainMenuAction.Cut: CutAction(); break;
                case MainMenuAction.Paste: PasteAction(); break;
            }
        }

        void NewFileAction()
        {
            mItemsViewOperations.NewFile();
        }

        void NewDirectoryAction()
        {
            mItemsViewOperations.NewDirectory();
        }

        void CutAction()
        {
            mItemsViewOperations.Cut();
        }

        void PasteAction()
        {
            mItemsViewOperations.Paste();
        }

        void CheckinAction()
        {
            mItemsViewOperations.Checkin();
        }

        void RefreshAction()
        {
            Refresh();
        }

        /// <summary>
        /// Refresh is allowed with nothing selected; every other action needs at least one selected
        /// row and the matching flag from the menu operations computed for the selection. Any
        /// exception is logged and the action is reported as unavailable, so a failing check never
        /// breaks the main menu.
        /// </summary>
        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            if (mbIsUpdating)
                return false;

            try
            {
                if (action == MainMenuAction.Refresh)
                    return true;

                SelectedPathsGroupInfo groupInfo = GetSelectedPathsGroupInfo();
                ItemMenuOperations menuOperations = ItemsMenuUpdater.GetAvailableMenuOperations(groupInfo);

                if (groupInfo.SelectedCount == 0)
                    return false;

                switch (action)
                {
                    case MainMenuAction.NewFile:
                        return menuOperations.HasFlag(ItemMenuOperations.AddPrivate);
                    case MainMenuAction.NewDirectory:
                        return menuOperations.HasFlag(ItemMenuOperations.AddPrivateDirectory);
                    case MainMenuAction.Cut:
                        return menuOperations.HasFlag(ItemMenuOperations.Cut);
                    case MainMenuAction.Paste:
                        return menuOperations.HasFlag(ItemMenuOperations.Paste);
                    case MainMenuAction.Checkin:
                        return menuOperations.HasFlag(ItemMenuOperations.Checkin);
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Settings are saved first, while the tree still holds its selection and scroll offset.
        /// The unhooking below mirrors every handler set in the constructor, BuildComponents and
        /// CreateButtonsArea.
        /// </summary>
        void IDisposable.Dispose()
        {
            SaveSettings();

            mEventExceptionsCatcher.UnsetClickEvent(mUpdateButton, UpdateButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDetailsToggleButton, ShowDetailsButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mLocksToggleButton, ShowLocksButton_Click);

            mEventExceptionsCatcher.RemoveHandler(mContentPanel, ContextRequestedEvent, ItemsTree_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mItemsTree.Tree, ItemsTree_KeyDown);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mItemsTree.Tree.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mItemsTree.Tree, ItemsTree_DoubleTapped);
            mEventExceptionsCatcher.UnsetRowDragStartedEvent(mItemsTree.Tree, ItemsTree_RowDragStarted);
            mEventExceptionsCatcher.UnsetPointerPressedEvent(mItemsTree.Tree, ItemsTree_PointerPressed);
            mEventExceptionsCatcher.UnsetRowExpandingEvent(mItemsTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.UnsetRowCollapsingEvent(mItemsTree.Source, Tree_RowCollapsing);

            mEventExceptionsCatcher.UnsetKeyDownEvent(this, ItemsView_KeyDown);

            // The details subview is detached from the split view before the panel itself is
            // disposed.
            mDynamicViewSplitView.RemoveSubview();
            mItemsTree.Dispose();
            mItemsViewMenu.Dispose();
            mHelpPanel.Dispose();
            mItemSearch.Dispose();
            mDetailsPanel.Dispose();
            // The locks view and the smart locks panel may be null, hence the null-conditional
            // calls.
            mLocksView?.Dispose();
            mDiscoverNewSmartLocksPanel?.Dispose();
        }

        /// <summary>
        /// Passing null means no paths are reselected after the reload.
        /// </summary>
        public void Refresh()
        {
            RefreshAndSelect(null);
        }

        /// <summary>
        /// Captures the current selection before reloading so the same paths can be selected again
        /// afterwards.
        /// </summary>
        void IItemsRefreshableView.RefreshAndSelect()
        {
            RefreshAndSelect(GetSelectedPaths());
        }

        void IItemsRefreshableView.RefreshAndSelect(List<string> pathsToSelect)
        {
            RefreshAndSelect(pathsToSelect);
        }

        /// <summary>
        /// Repaints only the branch column of realized rows, without reloading the tree.
        /// </summary>
        void IItemsRefreshableView.Redraw()
        {
            RedrawColumnInRealizedRows.ForBranch(mItemsTree.Tree);
        }

        void IFocusableView.Focus()
        {
            mItemsTree.Tree.FocusAsync();
        }

        internal WorkspaceTreeNode GetSelectedControlled(out string cmPath)
        {
            return ItemsSelection.GetSelectedControlled(mItemsTree, out cmPath);
        }

        internal string GetSelectedPathToRename(out bool bIsDirectory, out bool bIsControlled)
        {
            return ItemsSelection.GetSelectedPathToRename(
                mItemsTree, mExpandedTree, out bIsDirectory, out bIsControlled);
        }

        internal bool GetSelectedPathsToDelete(
            out List<string> controlled,
            out List<string> privateDirectories,
            out List<string> privateFiles)
        {
            return ItemsSelection.GetSelectedPathsToDelete(
                mItemsTree, mExpandedTree, out controlled, out privateDirectories, out privateFiles);
        }

        internal SelectedPathsGroupInfo GetSelectedPathsGroupInfo()
        {
            return ItemsSelection.GetSelectedGroupInfo(mItemsTree, mExpandedTree);
        }

        internal DiffInfo GetSelectedDiffInfoForDiffWithPrevious()
        {
            return ItemsSelection.GetSelectedDiffInfoForDiffWithPrevious(mItemsTree, mExpandedTree);
        }

        internal string GetDestinationPath()
        {
            return ItemsSelection.GetSelectedDestinationPath(mItemsTree, mExpandedTree);
        }

        internal RepositorySpec GetSelectedRepositorySpec()
        {
            return ItemsSelection.GetSelectedRepositorySpec(mItemsTree);
        }

        internal List<RepositorySpec> GetSelectedRepositorySpecs()
        {
            return ItemsSelection.GetSelectedRepositorySpecs(mItemsTree);
        }

        internal PendingChangesView GetDynamicPendingChangesView()
        {
            return GetContent() as PendingChangesView;
        }

        /// <summary>
        /// The locks view is refreshed before the reload; FillView is skipped if a load is already
        /// running, while the locks refresh still happens.
        /// </summary>
        internal void RefreshAndSelect(List<string> pathsToSelect)
        {
            mLocksView?.Refresh();
            FillView(pathsToSelect);
        }

        void IHelpView.ShowHelp()
        {
            ShowHelp.ForWorkspaceExplorer(
                mGuiHelpEvents, mGuiHelp, mWkInfo, mHelpPanel, true, null);
        }

        /// <summary>
        /// Expands parents as needed and replaces the current selection; focus moves to the tree
        /// only when the path was found and selected.
        /// </summary>
        bool IItemsNavigator.NavigateTo(string path)
        {
            bool bExpandTreeIfNeeded = true;
            bool bClearSelection = true;
            bool bSelected = ItemsSelection.FindAndSelectPath(
                path, mItemsTree.Tree, mExpandedTree, bExpandTreeIfNeeded, bClearSelection, null);
            if (bSelected)
                mItemsTree.Tree.Focus();
            return bSelected;
        }

        /// <summary>
        /// Results are added to mMainContainer, which holds the split views, so they appear over
        /// the tree area.
        /// </summary>
        void ItemSearch.IShowSearchResults.ShowSearchResults(Control resultsControl)
        {
            mMainContainer.Children.Add(resultsControl);
        }

        internal List<string> GetSelectedPaths(bool bResolveSymlinks = false)
        {
            return ItemsSelection.GetSelectedPaths(
                mItemsTree, mExpandedTree, bResolveSymlinks);
        }

        /// <summary>
        /// Runs after a checkout completes and resets the checked state of the pending-changes
        /// entries for the paths currently selected.
        /// </summary>
        void CheckoutOperationSuccessfullyFinished()
        {
            mCheckedStateManager.ResetStateForCheckedOutChanges(GetSelectedPaths());
        }

        /// <summary>
        /// The first lambda runs off the UI thread and rebuilds the model: branch info cache
        /// cleared, filters and tree reloaded, branch loads queued for root children, and lock
        /// status loaded. The second runs afterwards and updates the controls. If the background
        /// step threw, the exception is shown and the grid is not refilled, yet the finally block
        /// still hides progress and clears the flag, so a failed load never leaves the view stuck
        /// in updating.
        /// </summary>
        void FillView(List<string> pathsToSelect = null, Vector? preferredScrollPosition = null)
        {
            // Reentrancy guard: a refresh arriving during a load is dropped, not queued.
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.LoadingWorkspaceContent));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    BranchInfoCache.ClearCache();
                    FilterManager.Get().Reload(mWkInfo);
                    mExpandedTree.Reload();

                    // Only direct children of the root get branch loads queued here; deeper nodes
                    // queue theirs when their row is expanded in Tree_RowExpanding.
                    foreach (ExpandedTreeNode child in mExpandedTree.GetRootNode().GetChildren())
                    {
                        mExpandedTree.QueueBranchLoadIfNecessary(child);
                    }

                    mLockStatusCache.FillCache(mWkInfo);
                },
                () =>
                {
                    try
                    {
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        FillItems(mItemsTree, mExpandedTree, pathsToSelect, preferredScrollPosition);

                        // Branch info is loaded in a second background pass after the grid is
                        // filled, so rows appear first and the branch column fills in later.
                        LoadQueuedBranches();

                        ShowHelp.ForWorkspaceExplorer(
                            mGuiHelpEvents, mGuiHelp, mWkInfo, mHelpPanel, false, SetItemsRefreshEvent);

                        // A single row means the tree shows only one node with nothing under it,
                        // so the empty-state panel replaces the grid.
                        if (mItemsTree.Tree.Rows.Count == 1)
                        {
                            ShowEmptyStatePanel();
                            return;
                        }

                        ShowContentPanel();

                        RedrawColumnInRealizedRows.ForItemsAndStatus(
                            mItemsTree.Tree, mLockStatusCache, mWkInfo);
                    }
                    finally
                    {
                        mProgressControls.HideProgress();
                        mbIsUpdating = false;
                    }
                });
        }

        /// <summary>
        /// With no paths to select, the tree fills and chooses rows itself; otherwise it fills
        /// without selection and ItemsSelection selects the given paths and applies the preferred
        /// scroll offset. An empty list is treated the same as null.
        /// </summary>
        static void FillItems(
            PlasticTree<ExpandedTreeNode> itemsTree,
            ExpandedTree expandedTree,
            List<string> pathsToSelect,
            Vector? preferredScrollPosition)
        {
            bool bShouldLoadSelectedPaths = pathsToSelect != null && pathsToSelect.Count > 0;

            if (!bShouldLoadSelectedPaths)
            {
                itemsTree.FillItemsAndSelectRows(expandedTree, null, null);
                return;
            }

            itemsTree.FillItems(expandedTree, null);
            ItemsSelection.SelectPaths(pathsToSelect, itemsTree.Tree, expandedTree, preferredScrollPosition);
        }

        /// <summary>
        /// The empty-state panel is built lazily once and reused. Row 0 is selected so the
        /// selection is not empty, which lets CanPerformAction still offer actions such as a new
        /// file in the empty workspace.
        /// </summary>
        void ShowEmptyStatePanel()
        {
            if (mEmptyStatePanel == null)
                mEmptyStatePanel = CreateEmptyStatePanel();

            ReplaceContent(mEmptyStatePanel);

            mItemsTree.Tree.RowSelection.Select(0);
        }

        void ShowContentPanel()
        {
            ReplaceContent(mItemsTree.Tree);
        }

        /// <summary>
        /// Passed to the help display as the callback that records an items-refresh event with the
        /// current time.
        /// </summary>
        void SetItemsRefreshEvent()
        {
            mGuiHelpEvents.AddGuiEvent("items-refresh", DateTime.Now);
        }

        void LoadQueuedBranches()
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    BranchInfoCache.LoadQueuedBranches();
                },
                () =>
                {
                    RedrawColumnInRealizedRows.ForBranch(mItemsTree.Tree);
                });
        }

        void UpdateButton_Click(object sender, EventArgs e)
        {
            mGuiHelpEvents.AddGuiEvent("items-update", DateTime.Now);
            UpdateWorkspace();
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        void HelpButton_Click(object sender, EventArgs args)
        {
            ((IHelpView)this).ShowHelp();
        }

        /// <summary>
        /// The toggle's new checked state decides whether the details panel opens or closes;
        /// IsChecked is read with .Value, so it must not be null here.
        /// </summary>
        void ShowDetailsButton_Click(object sender, EventArgs args)
        {
            if (mDetailsToggleButton.IsChecked.Value)
            {
                ShowDetails();
                return;
            }

            HideDetails();
        }

        void ShowLocksButton_Click(object sender, EventArgs args)
        {
            ToggleLocksPanel();
        }

        /// <summary>
        /// Attached to mContentPanel rather than the grid, so a context request anywhere over the
        /// content area is routed to the items menu.
        /// </summary>
        void ItemsTree_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(mItemsTree.Tree, mItemsViewMenu, (Control)sender, e);
        }

        /// <summary>
        /// Escape cancels a pending cut and Enter opens or toggles the selected row; every other
        /// key goes to the menu's shortcut handling, which decides whether the event counts as
        /// handled.
        /// </summary>
        void ItemsTree_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (KeyboardEvents.IsEscapePressed(keyEvent))
            {
                keyEvent.Handled = true;
                mItemsViewOperations.ClearCut();
                return;
            }

            if (KeyboardEvents.IsEnterPressed(keyEvent))
            {
                keyEvent.Handled = true;
                OpenFileOrExpandCollapseDirectory();
                return;
            }

            keyEvent.Handled = mItemsViewMenu.ProcessKeyEvent(keyEvent);
        }

        void Selection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            mDelayedSelectionChangeRunner.Run();
        }

        void ItemsTree_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(mItemsTree.Tree, OpenFile, args);
        }

        /// <summary>
        /// Needs a prior pointer press on the tree, because DoDragDrop takes that event as its
        /// source. Only existing files are offered, so a drag of only directories does nothing. The
        /// stored press is cleared after the drop so a later drag cannot reuse it. Being async
        /// void, every exception must be caught here, which the catch block does.
        /// </summary>
        async void ItemsTree_RowDragStarted(object sender, TreeDataGridRowDragStartedEventArgs e)
        {
            try
            {
                if (mLastPointerPressed == null)
                    return;

                List<IStorageItem> files = await GetStorageItemsFrom(e.Models);

                if (files.Count == 0)
                    return;

                var data = new DataObject();
                data.Set(DataFormats.Files, files);

                DragDropEffects result = await DragDrop.DoDragDrop(
                    mLastPointerPressed,
                    data,
                    DragDropEffects.Copy);

                mLastPointerPressed = null;
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Remembers the latest press on the tree for use as the drag source in
        /// ItemsTree_RowDragStarted.
        /// </summary>
        void ItemsTree_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            mLastPointerPressed = e;
        }

        /// <summary>
        /// While a load is running, expansion of the root node is ignored, so filling the grid
        /// neither records the root as user-expanded nor reloads it a second time. Other rows
        /// record their path in the cache, reload the node from disk, queue branch loads for its
        /// children and start loading them.
        /// </summary>
        void Tree_RowExpanding(object sender, Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            ExpandedTreeNode node = (ExpandedTreeNode)(
                (HierarchicalRow<IPlasticTreeNode>)e.Row).Model;

            if (mbIsUpdating && ExpandedTreeNode.IsRootNode(node))
                return;

            mExpandedPathsCache.AddExpandedPath(node.RelativePath);

            mExpandedTree.ReloadNode(node);

            foreach (ExpandedTreeNode child in node.GetChildren())
            {
                mExpandedTree.QueueBranchLoadIfNecessary(child);
            }

            LoadQueuedBranches();
        }

        /// <summary>
        /// Only the cache entry is dropped; the node's loaded children are kept.
        /// </summary>
        void Tree_RowCollapsing(object sender, Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            ExpandedTreeNode node = (ExpandedTreeNode)(
                (HierarchicalRow<IPlasticTreeNode>)e.Row).Model;

            mExpandedPathsCache.RemoveExpandedPath(node.RelativePath);
        }

        /// <summary>
        /// Handles the search shortcut anywhere inside the view, not just in the tree, by selecting
        /// the search text and focusing the field.
        /// </summary>
        void ItemsView_KeyDown(object sender, KeyEventArgs e)
        {
            if (!GetPlasticShortcut.ForSearch().Matches(e))
                return;

            e.Handled = true;
            mItemSearch.SelectAllAndFocus(true);
        }

        /// <summary>
        /// When several rows are selected, the details panel shows the first selected node only; an
        /// empty selection clears it.
        /// </summary>
        void DelayedSelectionDidChange()
        {
            List<ExpandedTreeNode> selectedNodes = mItemsTree.GetSelectedNodes();

            if (selectedNodes.Count == 0)
            {
                mDetailsPanel.CleanDetails();
            }
            else
            {
                mDetailsPanel.ShowFSAttributes(selectedNodes[0]);
            }
        }

        /// <summary>
        /// The completion callback shows a window notification once the workspace update has
        /// finished.
        /// </summary>
        void UpdateWorkspace()
        {
            UpdateWorkspaceOperation updateOperation = new UpdateWorkspaceOperation(
                mWkInfo,
                mWindow.WorkspacePanel.WorkspaceView,
                mSwitcher,
                mMergeViewLauncher,
                new UpdateReport(mWindow),
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceModeNotificationUpdater);

            updateOperation.Run(
                UpdateWorkspaceOperation.UpdateType.Start,
                null,
                () => ShowWindowNotification.ForWorkspaceUpdateCompleted(
                        mWindow.WindowNotificationControl));
        }

        /// <summary>
        /// Double-tap opens only a single selected file; directories and multiple selections are
        /// ignored here.
        /// </summary>
        void OpenFile()
        {
            if (mItemsTree.GetSelectedNodes().Count != 1)
                return;

            if (GetSelectedPathsGroupInfo().FirstIsDirectory)
                return;

            mItemsViewOperations.Open();
        }

        /// <summary>
        /// With exactly one row selected, a file is opened and a directory toggles between expanded
        /// and collapsed.
        /// </summary>
        void OpenFileOrExpandCollapseDirectory()
        {
            List<ExpandedTreeNode> selectedNodes = mItemsTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            if (!GetSelectedPathsGroupInfo().FirstIsDirectory)
            {
                mItemsViewOperations.Open();
                return;
            }

            ExpandedTreeNode node = selectedNodes[0];
            if (mItemsTree.Tree.IsExpanded(node))
            {
                mItemsTree.Tree.Collapse(node);
                return;
            }

            mItemsTree.Tree.Expand(node);
        }

        /// <summary>
        /// Writes expanded paths, selected paths and scroll offset under this workspace id, the
        /// same keys the constructor reads on the next start.
        /// </summary>
        void SaveSettings()
        {
            WorkspaceExplorerSettings.SaveExpandedPaths(
                PlasticGuiConfig.GetConfigFile(),
                mWkInfo.Id,
                mExpandedPathsCache.GetExpandedPaths());

            WorkspaceExplorerSettings.SaveSelectedPaths(
                PlasticGuiConfig.GetConfigFile(),
                mWkInfo.Id,
                GetSelectedPathsToSave());

            // Scroll may be null when the grid has no scroll viewer, in which case a zero offset
            // is saved.
            Vector vector = mItemsTree.Tree.Scroll?.Offset ?? Vector.Zero;

            WorkspaceExplorerSettings.SaveScrollXPosition(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id, vector.X);

            WorkspaceExplorerSettings.SaveScrollYPosition(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id, vector.Y);
        }

        /// <summary>
        /// Saves nothing when more than 50 rows are selected: 51 selected rows save an empty list,
        /// while 50 are saved in full.
        /// </summary>
        List<string> GetSelectedPathsToSave()
        {
            if (mItemsTree.GetSelectedRowsCount() > MAX_SELECTED_PATHS_TO_SAVE)
                return new List<string>();

            return ItemsSelection.GetSelectedPaths(
                mItemsTree, mExpandedTree, false);
        }

        /// <summary>
        /// Each saved path for the workspace is added to a new cache; the static method touches no
        /// instance state, which lets the constructor call it before any control exists.
        /// </summary>
        static ExpandedPathsCache BuildExpandedPathsCache(string configFile, Guid wkId)
        {
            ExpandedPathsCache result = new ExpandedPathsCache();

            foreach (string expandedPath in WorkspaceExplorerSettings.GetExpandedPaths(configFile, wkId))
            {
                result.AddExpandedPath(expandedPath);
            }

            return result;
        }

        void ShowDetails()
        {
            mDetailsPanel.OnViewOpened();
            mDynamicViewSplitView.ShowSubview();
        }

        /// <summary>
        /// Also unchecks the toggle, because this method is handed to DetailsPanel as its close
        /// callback and the button must follow when the panel closes itself.
        /// </summary>
        void HideDetails()
        {
            mDetailsPanel.OnViewClosed();
            mDynamicViewSplitView.HideSubview();
            mDetailsToggleButton.IsChecked = false;
        }

        /// <summary>
        /// The first call creates the locks view through DynamicViewHandler and returns; later
        /// calls reuse it by refreshing, showing the subview and focusing it.
        /// </summary>
        void ShowLocks()
        {
            if (mLocksView == null)
            {
                mLocksView = DynamicViewHandler.ShowLocksDynamicView(
                    mRepSpec, mWindow, mContainerSplitView, mWindow.WorkspacePanel.WorkspaceView,
                    EnsureLockPanelIsOpen,
                    HideLocks,
                    mNotifyStatusBar,
                    mGuiHelpEvents,
                    mHelpPanel);
                return;
            }

            mLocksView.Refresh();
            mContainerSplitView.ShowSubview();
            mLocksView.Focus();
        }

        /// <summary>
        /// Lets the locks view ask to be shown: when the toggle is unchecked it is checked and then
        /// toggled, which ends in ShowLocks.
        /// </summary>
        void EnsureLockPanelIsOpen()
        {
            if (LocksButton.IsChecked == true)
                return;

            LocksButton.IsChecked = true;
            ToggleLocksPanel();
        }

        /// <summary>
        /// IsChecked is read with .Value, so this relies on the toggle never being null.
        /// </summary>
        void ToggleLocksPanel()
        {
            if (mLocksToggleButton.IsChecked.Value)
            {
                ShowLocks();
                return;
            }
            HideLocks();
        }

        /// <summary>
        /// Does nothing when the panel is already shown, which avoids clearing and re-adding the
        /// same control on every refresh.
        /// </summary>
        void ReplaceContent(Control panel)
        {
            if (mContentPanel.Children.Contains(panel))
                return;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(panel);
        }

        /// <summary>
        /// Handed to the locks view as its close callback, so closing from inside the panel also
        /// unchecks the toggle.
        /// </summary>
        void HideLocks()
        {
            mContainerSplitView.HideSubview();
            mLocksToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Each model is cast to ExpandedTreeNode; paths that are not existing files, such as
        /// directories, are skipped, and each remaining path is resolved through the window's
        /// storage provider one after another.
        /// </summary>
        async System.Threading.Tasks.Task<List<IStorageItem>> GetStorageItemsFrom(IEnumerable<object> nodes)
        {
            List<IStorageItem> result = new List<IStorageItem>();
            foreach(ExpandedTreeNode node in nodes)
            {
                if (System.IO.File.Exists(node.GetFullPath()))
                    result.Add(await mWindow.StorageProvider.TryGetFileFromPathAsync(node.GetFullPath()));
            }
            return result;
        }

        /// <summary>
        /// Nesting order: the tree sits in mContentPanel, which is the main side of
        /// mContainerSplitView where the locks view appears, and that split is the main side of
        /// mDynamicViewSplitView, whose subview is the details panel. The whole dock is wrapped in
        /// an overlay progress control that becomes MainView.
        /// </summary>
        void BuildComponents(IPlasticAPI api)
        {
            mDetailsPanel = new DetailsPanel(
                mWkInfo,
                new ItemsViewPreviewDescriptorBuilder(),
                HideDetails);

            // Cell rendering, search values and column sorting all read mLockStatusCache, and the
            // expand-root function reads mExpandedPathsCache, so both caches must be ready before
            // this call.
            mItemsTree = new PlasticTree<ExpandedTreeNode>(
                ItemsTreeDefinition.BuildColumns(),
                ItemsTreeDefinition.BuildCellRenderFunction(mWkInfo, mLockStatusCache),
                ItemsTreeDefinition.BuildSearchValueFunction(mWkInfo, mLockStatusCache),
                ItemsTreeDefinition.BuildExpandRootFunction(mExpandedPathsCache),
                null,
                null,
                new ItemsTreeDefinition.EqualityComparer(),
                ItemsTreeDefinition.BuildColumnComparers(mWkInfo, mLockStatusCache),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.ExplorerEmptyState),
                true,
                "ItemsTree",
                new Thickness(0, 1, 0, 0),
                null,
                null);

            mEventExceptionsCatcher.SetRowExpandingEvent(
                mItemsTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.SetRowCollapsingEvent(
                mItemsTree.Source, Tree_RowCollapsing);
            mEventExceptionsCatcher.SetKeyDownEvent(
                mItemsTree.Tree, ItemsTree_KeyDown);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mItemsTree.Tree.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mItemsTree.Tree, ItemsTree_DoubleTapped);
            mEventExceptionsCatcher.SetRowDragStartedEvent(
                mItemsTree.Tree, ItemsTree_RowDragStarted);
            mEventExceptionsCatcher.SetPointerPressedEvent(
                mItemsTree.Tree, ItemsTree_PointerPressed);

            // Must run before the help panel and progress controls are built, because it creates
            // the buttons and the search field they use.
            Panel buttonsPanel = CreateButtonsArea();

            mHelpPanel = HelpPanel.BuildForPlastic(
                ViewType.ItemsView,
                BuildHelpActions(api),
                PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutItemsHelp));


            mContentPanel = new Panel();
            // A transparent background makes the panel take pointer hits over empty space, so
            // context requests fire even where there are no rows.
            mContentPanel.Background = Brushes.Transparent;
            mContentPanel.Children.Add(mItemsTree.Tree);

            mDiscoverNewSmartLocksPanel = NewSmartLocksNotification.Build(
                mContentPanel,
                mWkInfo);

            mEventExceptionsCatcher.AddHandler(
                mContentPanel, ContextRequestedEvent, ItemsTree_ContextRequested);

            mContainerSplitView = new PlasticSplitView(mContentPanel);
            mDynamicViewSplitView = new PlasticSplitView(mContainerSplitView);
            // The details panel starts at 0.3 of the width with a 300 minimum.
            mDynamicViewSplitView.SetSubview(
                mDetailsPanel, DETAILS_SPLIT_VIEW_INIT_PROPORTION, DETAILS_SPLIT_VIEW_MIN_WIDTH, -1);

            mMainContainer.Children.Add(mDynamicViewSplitView);

            DockPanel dock = new DockPanel();
            dock.AddChildren(
                buttonsPanel, null, mMainContainer, null, mHelpPanel);

            OverlayProgressControl overlayPanel = new OverlayProgressControl(dock);
            MainView = overlayPanel;

            // The progress controls receive the refresh, update and help buttons along with the
            // overlay and status bar.
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                overlayPanel,
                mRefreshButton,
                mUpdateButton,
                mHelpButton);
        }

        /// <summary>
        /// LastChildFill is off so none of the buttons or the search field is stretched to fill the
        /// bar.
        /// </summary>
        Panel CreateButtonsArea()
        {
            DockPanel buttonsArea = new DockPanel();
            buttonsArea.LastChildFill = false;

            // The tooltip appends the refresh shortcut's display text to the localized label.
            mRefreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Refresh),
                $"{PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton)} ({GetPlasticShortcut.ForRefresh().ToDisplayString()})",
                18);
            mRefreshButton.Margin = new Thickness(5);
            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            mUpdateButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton));

            mEventExceptionsCatcher.SetClickEvent(mUpdateButton, UpdateButton_Click);

            // The search results popup is added to mMainContainer during this call, which is why
            // that field is set up at construction.
            mItemSearch = ItemSearch.BuildForItemsView(
                new WorkspaceSearchResultPathResolver(mWkInfo),
                this,
                mWkInfo);

            mItemSearch.SetItemsNavigator(this);
            mItemSearch.SetSearchProvider(new WorkspaceTreeSearchProvider(mWkInfo));
            mItemSearch.SearchField.Margin = new Thickness(0, 5, 5, 5);

            mHelpButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Help),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpButtonText),
                18);

            mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);
            mHelpButton.Margin = new Thickness(0, 0, 5, 0);

            mDetailsToggleButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DetailsToggleTooltip));

            mEventExceptionsCatcher.SetClickEvent(mDetailsToggleButton, ShowDetailsButton_Click);
            mDetailsToggleButton.Margin = new Thickness(0, 0, 5, 0);

            mLocksToggleButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.LocksToggleTooltip));

            mEventExceptionsCatcher.SetClickEvent(mLocksToggleButton, ShowLocksButton_Click);
            mLocksToggleButton.Margin = new Thickness(0, 0, 5, 0);

            buttonsArea.AddChildren(
                null,
                new Control[] { mRefreshButton, mUpdateButton },
                null,
                new Control[] {
                    mLocksToggleButton,
                    mItemSearch.SearchField,
                    mDetailsToggleButton,
                    mHelpButton },
                null);
            return buttonsArea;
        }

        /// <summary>
        /// Static and built only on first use by ShowEmptyStatePanel; the border adds the same
        /// 1-pixel top edge the tree uses.
        /// </summary>
        static Control CreateEmptyStatePanel()
        {
            EmptyStatePanel panel = new EmptyStatePanel(
                PlasticImages.GetImage(PlasticImages.Name.NoChanges));
            panel.SetExplanationText(
                PlasticLocalization.GetString(PlasticLocalization.Name.ExplorerEmptyState));
            return Borders.CreateBorder(panel, new Thickness(0, 1, 0, 0));
        }

        /// <summary>
        /// Maps each help panel action to a handler; ClearLocks opens the locks panel through
        /// ShowLocks without changing the toggle's checked state.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActions(IPlasticAPI api)
        {
            return new Dictionary<HelpAction, Action>()
            {
                { HelpAction.Update, () => UpdateWorkspace() },
                { HelpAction.ConfigLocks, () => OpenConfigureLockRulesPage.Run(mWkInfo, api) },
                { HelpAction.ClearLocks, () => ShowLocks() },
                { HelpAction.AddGitIgnore, () => AddIgnoreRules.ForUnity(mWkInfo, this) },
                { HelpAction.AddDotIgnore, () => AddIgnoreRules.ForVisualStudio(mWkInfo, this) }
            };
        }

        bool mbIsUpdating;
        Control mEmptyStatePanel;
        Panel mContentPanel;
        // built at once: the item search adds its results popup while the buttons are built
        readonly Panel mMainContainer = new Panel();
        DetailsPanel mDetailsPanel;
        Button mRefreshButton;
        Button mUpdateButton;
        Button mHelpButton;
        ToggleButton mDetailsToggleButton;
        ToggleButton mLocksToggleButton;
        ItemSearch mItemSearch;
        PlasticTree<ExpandedTreeNode> mItemsTree;
        PlasticSplitView mDynamicViewSplitView;
        PlasticSplitView mContainerSplitView;
        HelpPanel mHelpPanel;
        IProgressControls mProgressControls;
        /// <summary>
        /// Latest pointer press on the tree, kept only as the source for the next drag and cleared
        /// after a drop.
        /// </summary>
        PointerEventArgs mLastPointerPressed;
        /// <summary>
        /// Null until the locks panel is first shown.
        /// </summary>
        LocksView mLocksView;
        DiscoverNewSmartLocksPanel mDiscoverNewSmartLocksPanel;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly PlasticWindow mWindow;
        readonly IViewSwitcher mSwitcher;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly PendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly NotifyStatusBar mNotifyStatusBar;
        /// <summary>
        /// Tracks the relative paths of expanded rows; rows add and remove themselves on expand and
        /// collapse, and the cache is saved in SaveSettings.
        /// </summary>
        readonly ExpandedPathsCache mExpandedPathsCache;
        readonly GuiHelp mGuiHelp;
        readonly ExpandedTree mExpandedTree;
        readonly LockStatusCache mLockStatusCache;
        readonly ItemsViewOperations mItemsViewOperations;
        readonly ItemsViewMenu mItemsViewMenu;
        readonly DelayedActionRunner mDelayedSelectionChangeRunner;
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;

        /// <summary>
        /// Share of the width given to the details panel when the split is first shown.
        /// </summary>
        const double DETAILS_SPLIT_VIEW_INIT_PROPORTION = 0.3;
        const int DETAILS_SPLIT_VIEW_MIN_WIDTH = 300;
        /// <summary>
        /// Limit for saving the selection, and also the poll interval in milliseconds in
        /// WaitForViewToLoadAsync and the value given to the selection runner.
        /// </summary>
        const int MAX_SELECTED_PATHS_TO_SAVE = 50;
    }
}
