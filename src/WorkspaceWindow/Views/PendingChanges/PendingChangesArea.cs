/*
 * Builds a pending-changes panel: a tree of workspace changes above a merge-links list, then a
 * splitter and a diff viewer at the bottom. FillTable does the loading on a background thread
 * through a thread waiter, which reads the status, reviews and issue tracker. Its completion
 * callback then fills the tree, the merge links, the linked tasks and the help panel on the UI
 * side. An updating flag drops overlapping refreshes, and a single pending action runs once each
 * refresh ends. Selection changes go through a delayed runner that shows the selected change's
 * diff, and dropping rows onto a changelist moves them there. All tree and checkbox handlers go
 * through one exceptions catcher, and Dispose detaches every one of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Theme;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.Text;
using Codice.Client.Common.Threading;
using Codice.Client.IssueTracker;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.LogWrapper;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.IssueTrackers;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.PendingMergeLinks;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// Grid hosting the pending-changes tree, merge links and diff viewer; registered as a theme
    /// listener from construction until Dispose.
    /// </summary>
    internal class PendingChangesArea : Grid, AppTheme.IChangeListener
    {
        /// <summary>
        /// True from the moment FillTable accepts a refresh until its completion callback's finally
        /// block runs, whether the load failed or not.
        /// </summary>
        internal bool IsUpdating { get { return mbIsUpdating; } }
        /// <summary>
        /// DateTime.MinValue until a refresh's background work throws; only that path updates it,
        /// not display errors from the completion callback.
        /// </summary>
        internal DateTime LastExceptionRaisedDuringRefresh
        {
            get { return mDateTimeLastExceptionRaisedDuringRefresh; }
        }

        internal Avalonia.Controls.TreeDataGrid Tree { get { return mPlasticTree.Tree; } }
        internal PlasticTree<PendingChangeInfo> PlasticTree { get { return mPlasticTree; } }
        internal DiffViewer DiffViewer { get { return mDiffViewer; } }
        internal LinkedTasksView LinkedTasksView { get { return mLinkedTasksView; } }
        internal PendingMergeLinksArea PendingMergeLinksArea {get { return mPendingMergeLinksArea; } }

        internal IssueTrackerExtension IssueTrackerExtension { get { return mIssueTrackerExtension; } }

        internal Button CheckAllCheckbox { get { return mCheckAllCheckbox; } }

        /// <summary>
        /// Order matters here: BuildComponents creates the tree and the check-all checkbox, so both
        /// exist before the runner and the selection handler use them.
        /// </summary>
        internal PendingChangesArea(
            PlasticWindow parentWindow,
            PlasticSplitView linkedTasksSplitView,
            WorkspaceInfo wkInfo,
            PendingChangesViewCheckedStateManager checkedStateManager,
            NotifyStatusBar notifyStatusBar,
            IChangelistMenuOperations changelistMenuOperations,
            bool bIsSidePanel,
            Action onCloseLinkedTasksAction)
        {
            mParentWindow = parentWindow;
            mLinkedTasksSplitView = linkedTasksSplitView;
            mWkInfo = wkInfo;
            mCheckedStateManager = checkedStateManager;
            mChangelistMenuOperations = changelistMenuOperations;
            mbIsSidePanel = bIsSidePanel;

            BuildComponents(notifyStatusBar, onCloseLinkedTasksAction);

            // The runner is created before the SelectionChanged handler is attached, because that
            // handler calls mRunner.Run and would hit a null runner otherwise.
            mRunner = new DelayedActionRunner(50, 150, OnDelayedSelectionDidChange);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mPlasticTree.Tree.RowSelection, Selection_SelectionChanged);

            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// Mirrors every Set call made in the constructor, CreateChangesAndMergeLinksArea and
        /// BuildItemColumnHeaderPanel, so no handler keeps this area alive after the tree and child
        /// views are disposed.
        /// </summary>
        internal void Dispose()
        {
            AppTheme.RemoveChangeListener(this);

            mEventExceptionsCatcher.UnsetClickEvent(mCheckAllCheckbox, CheckClearAll_Click);

            mEventExceptionsCatcher.UnsetSelectionChangingEvent(
                mPlasticTree.Tree, Tree_SelectionChanging);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mPlasticTree.Tree.RowSelection, Selection_SelectionChanged);

            mEventExceptionsCatcher.UnsetRowExpandingEvent(
                mPlasticTree.Source, Tree_RowExpanding);

            mEventExceptionsCatcher.UnsetRowExpandedEvent(
                mPlasticTree.Source, Tree_RowExpanded);

            mEventExceptionsCatcher.UnsetRowCollapsingEvent(
                mPlasticTree.Source, Tree_RowCollapsing);

            mEventExceptionsCatcher.UnsetRowDragStartedEvent(
                mPlasticTree.Tree, Tree_OnRowDragStarted);

            mEventExceptionsCatcher.UnsetRowDragOverEvent(
                mPlasticTree.Tree, Tree_OnRowDragOver);

            mEventExceptionsCatcher.UnsetRowDropEvent(
                mPlasticTree.Tree, Tree_RowDrop);

            mPlasticTree.Dispose();
            mPendingMergeLinksArea.Dispose();

            // The linked tasks subview is removed from the split view before the linked tasks view
            // itself is disposed.
            mLinkedTasksSplitView.RemoveSubview();
            ((IDisposable)mLinkedTasksView).Dispose();
            mDiffViewer.Dispose();
        }

        /// <summary>
        /// Only rows the tree has already realized get their path inlines rebuilt for the new
        /// theme.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            PendingChangesTreeDefinition.UpdatePathInlinesInRealizedRows(mPlasticTree.Tree);
        }

        /// <summary>
        /// Delegates to the tree built by the last FillTable, so it needs at least one completed
        /// refresh.
        /// </summary>
        internal ChangeInfo GetChangedForMoved(ChangeInfo sourceChange)
        {
            return mPendingChangesTree.GetChangedForMoved(sourceChange);
        }

        /// <summary>
        /// Both lists come from the tree's checked state; selectedChangelists and bExcludePrivates
        /// narrow what is returned.
        /// </summary>
        internal void GetCheckedChanges(
            List<ChangelistNode> selectedChangelists,
            bool bExcludePrivates,
            out List<ChangeInfo> changes,
            out List<ChangeInfo> dependenciesCandidates)
        {
            mPendingChangesTree.GetCheckedChanges(selectedChangelists,
                bExcludePrivates, out changes, out dependenciesCandidates);
        }

        /// <summary>
        /// The list is copied into a HashSet before the lookup, so duplicate entries in
        /// selectedChanges count once.
        /// </summary>
        internal List<ChangeInfo> GetDependenciesCandidates(
            List<ChangeInfo> selectedChanges, bool bExcludePrivates)
        {
            return mPendingChangesTree.GetDependenciesCandidates(
                new HashSet<ChangeInfo>(selectedChanges), bExcludePrivates);
        }

        /// <summary>
        /// Only the first selected row is passed to the activator, even when several rows are
        /// selected; with no selection nothing happens.
        /// </summary>
        internal void ToggleSelectedChanges()
        {
            if (!mPlasticTree.HasSelectedRows())
                return;

            mSelectionActivator.OnSelectionActivated(
                mPlasticTree.GetAllSelection()[0]);
        }

        /// <summary>
        /// A call made while a refresh is running returns at once and is not queued. If
        /// pendingChangesStatus is null, the status and pending merge links are computed on the
        /// worker thread, and the pending-changes notification is updated afterwards. A status
        /// passed in by the caller skips both steps.
        /// </summary>
        internal void FillTable(
            IProgressControls progressControls, GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp, HelpPanel helpPanel,
            PendingChangesStatus pendingChangesStatus,
            INewChangesInWk newChangesInWk,
            FilterEntry filterEntry, bool hasAllMergeChangesRequiredError,
            Action<List<CodeReviewCommentInfo>> updateReviewsChangeToApplyAction,
            Action<string> updateAutoTextCheckinCommentAction,
            Action<IssueTrackerExtension> updateLinkedTasksButtonStateAction,
            IShowContentView showContentView,
            IUpdatePendingChanges updatePendingChanges)
        {
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.LoadingPendingChanges));

            // Captured before the worker can replace pendingChangesStatus, so it records whether
            // the caller supplied a status.
            bool bHasToUpdatePendingChangesNotification = pendingChangesStatus == null;
            List<CodeReviewCommentInfo> reviewsChangeToApply = null;
            Exception upgradeServerError = null;
            string defaultComment = string.Empty;
            WorkspaceStatusOptions options = WorkspaceStatusOptions.None;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                () =>
                {
                    // An upgrade-server error is held back here and shown later without stopping
                    // the refresh; any other exception propagates to the waiter.
                    reviewsChangeToApply = LoadReviewsChangeToApply(
                        mWkInfo, out upgradeServerError);

                    defaultComment = GetDefaultComment.GetHeaderStr(mWkInfo);

                    FilterManager.Get().Reload(mWkInfo);

                    // The diff viewer's data provider is cleared before the new tree replaces the
                    // old one.
                    mDiffViewer.ClearDataProvider();

                    options = GetStatus.DefaultOptions();

                    if (pendingChangesStatus == null)
                    {
                        // Signals the detector only when this refresh computes the status itself.
                        if (newChangesInWk != null)
                            newChangesInWk.Detected();

                        pendingChangesStatus = new PendingChangesStatus(
                            GetStatus.ForWorkspace(mWkInfo, options,
                                PendingChangesOptions.GetMovedMatchingOptions()),
                            Plastic.API.GetPendingMergeLinks(mWkInfo));
                    }

                    // Stored under mSyncLock because it is written from the worker thread and read
                    // back on the UI side through GetStatusResult.
                    SetStatusResult(pendingChangesStatus.WorkspaceStatusResult);

                    mPendingMergeLinks = pendingChangesStatus.PendingMergeLinks;

                    // The three configuration flags are read at build time, so changing them takes
                    // effect on the next refresh.
                    mPendingChangesTree = BuildPendingChangesTree.FromChanges(
                        mWkInfo,
                        pendingChangesStatus.WorkspaceStatusResult.Changes,
                        mCheckedStateManager,
                        PlasticGuiConfig.Get().Configuration.CommitUseChangeLists,
                        PlasticGuiConfig.Get().Configuration.CommitGroupInCategories,
                        PlasticGuiConfig.Get().Configuration.CommitViewAsATree);

                    mIssueTrackerExtension = IssueTrackerExtensionCache.GetIssueTracker(
                        GlobalConfig.Instance,
                        Plastic.API.GetRepositorySpec(mWkInfo));
                },
                () =>
                {
                    // The focused element is captured before the tree is refilled and refocused in
                    // finally, so a refresh does not steal keyboard focus.
                    IInputElement focusedElement = this.GetFocusedElement();

                    try
                    {
                        // A failure in the background work stops the refresh after recording the
                        // time. The return still runs the finally block, so progress is hidden,
                        // the flag is cleared and any after-update action fires.
                        if (waiter.Exception != null)
                        {
                            mDateTimeLastExceptionRaisedDuringRefresh = DateTime.Now;
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        if (upgradeServerError != null)
                            ExceptionsHandler.DisplayException(upgradeServerError);

                        updateReviewsChangeToApplyAction.Invoke(reviewsChangeToApply);
                        updateAutoTextCheckinCommentAction.Invoke(defaultComment);

                        // Passing null keeps the tree's default selection function in charge of
                        // which rows get selected after the refill.
                        mPlasticTree.FillItemsAndSelectRows(
                            mPendingChangesTree, null, filterEntry.GetFilter());

                        mPendingMergeLinksArea.Update(mPendingMergeLinks);
                        updateLinkedTasksButtonStateAction.Invoke(mIssueTrackerExtension);

                        // Must run after mIssueTrackerExtension was replaced by the worker,
                        // because it compares the view's old extension with the new one.
                        UpdateLinkedTasksView();

                        PlasticGui.Help.ShowHelp.ForPendingChanges(
                            guiHelpEvents, guiHelp, mWkInfo,
                            GetStatusResult(), mPendingMergeLinks,
                            hasAllMergeChangesRequiredError, options,
                            MergeInProgress.GetLinkInfo(mWkInfo, Plastic.API).Link,
                            filterEntry.GetText(), mPendingChangesTree.GetChangesCount(),
                            helpPanel, false);

                        if (bHasToUpdatePendingChangesNotification)
                        {
                            CheckPendingChanges.UpdateNotification(
                                mWkInfo, updatePendingChanges, pendingChangesStatus);
                        }

                        // The content panel is shown when there is at least one pending change or
                        // pending merge link; otherwise the empty state panel is shown.
                        if (mPendingChangesTree.HasPendingChanges() ||
                            mPendingMergeLinksArea.HasPendingMergeLinks)
                        {
                            showContentView.ShowContentPanel();
                            return;
                        }

                        showContentView.ShowEmptyStatePanel();
                    }
                    finally
                    {
                        progressControls.HideProgress();
                        focusedElement?.Focus();
                        mbIsUpdating = false;

                        // The action is copied and the field cleared before invoking it, so it
                        // runs only once per refresh. An action that calls RunAfterUpdate again
                        // schedules its successor rather than being wiped.
                        Action afterUpdate = mAfterUpdate;
                        mAfterUpdate = null;
                        afterUpdate?.Invoke();
                    }
                });
        }

        /// <summary>
        /// Single slot: a second call before the current refresh ends replaces the first action
        /// instead of adding to it.
        /// </summary>
        internal void RunAfterUpdate(Action action)
        {
            mAfterUpdate = action;
        }

        /// <summary>
        /// Repeats the help call made by FillTable, but with fresh default status options and the
        /// final flag set to true. It reads the tree and status from the last completed refresh.
        /// </summary>
        internal void ShowHelp(
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, HelpPanel helpPanel,
            string filterText, bool hasAllMergeChangesRequiredError)
        {
            PlasticGui.Help.ShowHelp.ForPendingChanges(
                guiHelpEvents, guiHelp, mWkInfo,
                GetStatusResult(), mPendingMergeLinks,
                hasAllMergeChangesRequiredError, GetStatus.DefaultOptions(),
                MergeInProgress.GetLinkInfo(mWkInfo, Plastic.API).Link, filterText,
                mPendingChangesTree.GetChangesCount(),
                helpPanel, true);
        }

        /// <summary>
        /// Returns null for a side panel, when there is no issue tracker extension, or when the
        /// extension is not working online.
        /// </summary>
        internal TaskToBeLinkedData GetTaskToBeLinkedData()
        {
            return HasLinkedTasks() ?
                mLinkedTasksView.GetTaskToBeLinkedData() :
                null;
        }

        internal void CleanLinkedTasks()
        {
            mLinkedTasksView.CleanTasks();
        }

        internal List<ChangeInfo> GetAllChanges()
        {
            return mPendingChangesTree.GetAllChanges();
        }

        /// <summary>
        /// Records a feature-use event for the workspace's repository before showing the linked
        /// tasks subview.
        /// </summary>
        internal void ShowLinkedTasks()
        {
            TrackFeatureUseEvent.For(
                Plastic.API.GetRepositorySpec(mWkInfo),
                "show linked tasks");

            SetLinkedTasksViewVisibility(true);
        }

        internal void HideLinkedTasks()
        {
            SetLinkedTasksViewVisibility(false);
        }

        /// <summary>
        /// The activator decides the new check state; the click arguments are not inspected.
        /// </summary>
        void CheckClearAll_Click(object sender, EventArgs args)
        {
            mSelectionActivator.OnCheckUncheckAllStateChanged();
        }

        void Selection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            mRunner.Run();
        }

        /// <summary>
        /// Cancelling the selection change keeps the current diff on screen when the
        /// unsaved-changes handler reports that it was cancelled.
        /// </summary>
        void Tree_SelectionChanging(object sender, CancelEventArgs e)
        {
            DiffUnsavedChangesHandler.HandleUnsavedChanges(
                mDiffViewer, out bool wasCanceled);

            e.Cancel = wasCanceled;
        }

        /// <summary>
        /// Only Move is ever offered; rows the helper rejects cannot be dragged at all.
        /// </summary>
        void Tree_OnRowDragStarted(object sender, TreeDataGridRowDragStartedEventArgs e)
        {
            e.AllowedEffects = DragDropHelper.IsDragAllowed(mWkInfo, e) ?
                DragDropEffects.Move :
                DragDropEffects.None;
        }

        /// <summary>
        /// The helper can adjust the drop position, for example onto a parent changelist row, and
        /// the adjusted position replaces the one the tree proposed.
        /// </summary>
        void Tree_OnRowDragOver(object sender, TreeDataGridRowDragEventArgs e)
        {
            if (!DragDropHelper.IsDropAllowed(e, mPlasticTree, out TreeDataGridRowDropPosition newPosition))
            {
                e.Inner.DragEffects = DragDropEffects.None;
                return;
            }

            e.Inner.DragEffects = DragDropEffects.Move;
            e.Position = newPosition;
        }

        /// <summary>
        /// Finds the changelist that contains the target row. A drop outside any changelist, or one
        /// with no recognizable dragged changes, does nothing. Otherwise the dragged changes move
        /// to that changelist by name.
        /// </summary>
        void Tree_RowDrop(object sender, TreeDataGridRowDragEventArgs e)
        {
            ChangelistNode changelist =
                GetChangelistAncestor.ForNode(e.TargetRow.Model as IPlasticTreeNode);

            if (changelist == null)
                return;

            List<PendingChangeInfo> draggingItems =
                DragDropHelper.GetChangeInfos(e.Inner.Data, mPlasticTree);

            if (draggingItems == null ||
                draggingItems.Count == 0)
                return;

            mChangelistMenuOperations.MoveToChangelist(
                draggingItems.Select(c => c.ChangeInfo).ToList(),
                changelist.ChangelistInfo.Name);
        }

        /// <summary>
        /// Expansion and collapse are recorded in mExpandedNodesCache, which is the same cache
        /// handed to the tree's expand function in CreateChangesAndMergeLinksArea.
        /// </summary>
        void Tree_RowExpanding(object sender, Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            mExpandedNodesCache.ExpandNode(
                ((Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode>)e.Row).Model);
        }

        /// <summary>
        /// Skipped while the tree is refilling or collapsing, so only expansions made outside those
        /// phases start the recursive expand.
        /// </summary>
        void Tree_RowExpanded(object sender, Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            if (mPlasticTree.IsUpdatingOrCollapsing)
                return;

            mPlasticTree.ExpandOrCollapseRecursive(
                (Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode>)e.Row);
        }

        void Tree_RowCollapsing(object sender, Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            mExpandedNodesCache.CollapseNode(
                ((Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode>)e.Row).Model);
        }

        /// <summary>
        /// Runs through mRunner rather than directly from SelectionChanged. When the selection
        /// helper yields no change, the placeholder panel replaces the diff. Otherwise the diff
        /// also receives the change paired with a move.
        /// </summary>
        void OnDelayedSelectionDidChange()
        {
            ChangeInfo selectedChange = PendingChangesTreeSelection.GetSelectedChange(mPlasticTree);

            if (selectedChange == null)
            {
                mDiffViewer.ShowNoItemsSelectedPanel(false);
                return;
            }

            mDiffViewer.ShowDiffFromChange(selectedChange, mPendingChangesTree.GetChangedForMoved(selectedChange));
        }

        /// <summary>
        /// isChecked is ignored; the activator toggles the node from its own state.
        /// </summary>
        void OnCheckBoxClicked(IPlasticTreeNode node, bool isChecked)
        {
            mSelectionActivator.OnSelectionActivated(node);
        }

        /// <summary>
        /// Cleaning is decided before the new extension is assigned, since IsCleanLinkedTasksNeeded
        /// compares against the view's previous extension.
        /// </summary>
        void UpdateLinkedTasksView()
        {
            if (IsCleanLinkedTasksNeeded())
                CleanLinkedTasks();

            mLinkedTasksView.IssueTrackerExtension = mIssueTrackerExtension;
        }

        /// <summary>
        /// The items argument is unused; the activator recomputes the check-all state from the tree
        /// itself.
        /// </summary>
        void UpdateCheckUncheckAllState(IEnumerable<IPlasticTreeNode> items)
        {
            mSelectionActivator.UpdateCheckUncheckAllState();
        }

        void SetStatusResult(WorkspaceStatusResult statusResult)
        {
            lock (mSyncLock)
            {
                mStatusResult = statusResult;
            }
        }

        WorkspaceStatusResult GetStatusResult()
        {
            lock (mSyncLock)
            {
                return mStatusResult;
            }
        }

        void SetLinkedTasksViewVisibility(bool bVisible)
        {
            if (bVisible)
            {
                mLinkedTasksSplitView.ShowSubview();
                return;
            }

            mLinkedTasksSplitView.HideSubview();
        }

        /// <summary>
        /// Reads mIssueTrackerExtension, so it expects a completed FillTable.
        /// </summary>
        bool HasLinkedTasks()
        {
            if (mbIsSidePanel)
                return false;

            if (mIssueTrackerExtension.Extension == null)
                return false;

            return mIssueTrackerExtension.GetWorkingMode() == ExtensionWorkingMode.Online;
        }

        /// <summary>
        /// A hidden view is always cleaned. A visible view with no extension yet keeps its tasks.
        /// Otherwise tasks are kept only while the extension name is unchanged, so a refresh
        /// switching from extension A to B clears them.
        /// </summary>
        bool IsCleanLinkedTasksNeeded()
        {
            if (!mLinkedTasksView.IsVisible)
                return true;

            if (mLinkedTasksView.IssueTrackerExtension == null)
                return false;

            return mIssueTrackerExtension.ExtensionName
                != mLinkedTasksView.IssueTrackerExtension.ExtensionName;
        }

        /// <summary>
        /// Outer layout is tree area, splitter, diff viewer, sharing height 0.45 to 0.55 by star
        /// sizing. For example, 1000 pixels left after the splitter give about 450 and 550.
        /// </summary>
        void BuildComponents(NotifyStatusBar notifyStatusBar, Action onCloseLinkedTasksAction)
        {
            mLinkedTasksView = new LinkedTasksView(mParentWindow, notifyStatusBar, onCloseLinkedTasksAction);

            RowDefinition changesRowDefinition = new RowDefinition();
            RowDefinition gridSplitterRowDefinition = new RowDefinition();
            RowDefinition diffViewerRowDefinition = new RowDefinition();

            changesRowDefinition.Height = new GridLength(0.45, GridUnitType.Star);
            gridSplitterRowDefinition.Height = GridLength.Auto;
            diffViewerRowDefinition.Height = new GridLength(0.55, GridUnitType.Star);

            RowDefinitions.Add(changesRowDefinition);
            RowDefinitions.Add(gridSplitterRowDefinition);
            RowDefinitions.Add(diffViewerRowDefinition);

            Grid changesAndLinksGrid = CreateChangesAndMergeLinksArea();
            GridSplitter rowSplitter = Splitters.CreateHorizontalSplitter();
            mDiffViewer = new DiffViewer(
                mWkInfo, new BranchResolver(), mParentWindow, null, null,
                null, null, null, false, null);
            // Starts on the no-selection panel until the first delayed selection change chooses a
            // diff.
            mDiffViewer.ShowNoItemsSelectedPanel(false);

            // SetRow is Grid's static attached-property setter, so it applies to any child
            // regardless of which grid calls it.
            SetRow(changesAndLinksGrid, 0);
            SetRow(rowSplitter, 1);
            SetRow(mDiffViewer, 2);

            Children.Add(changesAndLinksGrid);
            Children.Add(rowSplitter);
            Children.Add(mDiffViewer);
        }

        /// <summary>
        /// Inner layout splits the tree and merge links 0.6 to 0.4 around an auto-height splitter.
        /// The merge links area receives the splitter and both of its row definitions.
        /// </summary>
        Grid CreateChangesAndMergeLinksArea()
        {
            Grid grid = new Grid();

            RowDefinition changesRowDefinition = new RowDefinition();
            RowDefinition gridSplitterRowDefinition = new RowDefinition();
            RowDefinition mergeLinksRowDefinition = new RowDefinition();

            changesRowDefinition.Height = new GridLength(0.6, GridUnitType.Star);
            gridSplitterRowDefinition.Height = GridLength.Auto;
            mergeLinksRowDefinition.Height = new GridLength(0.4, GridUnitType.Star);

            grid.RowDefinitions.Add(changesRowDefinition);
            grid.RowDefinitions.Add(gridSplitterRowDefinition);
            grid.RowDefinitions.Add(mergeLinksRowDefinition);

            // BuildItemColumnHeaderPanel runs while the arguments are evaluated, so
            // mCheckAllCheckbox exists before the SelectionActivator below is given it.
            mPlasticTree =
                new PlasticTree<PendingChangeInfo>(
                    PendingChangesTreeDefinition.BuildColumns(BuildItemColumnHeaderPanel()),
                    PendingChangesTreeDefinition.BuildCellRenderFunction(
                        OnCheckBoxClicked, IsGroupInCategoriesOptionEnabled),
                    PendingChangesTreeDefinition.BuildSearchValueFunction(),
                    PendingChangesTreeDefinition.BuildExpandFunction(mExpandedNodesCache),
                    PendingChangesTreeDefinition.BuildDefaultSelectionFunction(),
                    null,
                    new PendingChangesTreeDefinition.EqualityComparer(),
                    PendingChangesTreeDefinition.BuildColumnComparers(),
                    SelectionType.Extended,
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.PendingChanges),
                    true,
                    "PendingChangesTree",
                    new Avalonia.Thickness(0),
                    UpdateCheckUncheckAllState,
                    null);

            mEventExceptionsCatcher.SetSelectionChangingEvent(
                mPlasticTree.Tree, Tree_SelectionChanging);

            mEventExceptionsCatcher.SetRowExpandingEvent(
                mPlasticTree.Source, Tree_RowExpanding);

            mEventExceptionsCatcher.SetRowExpandedEvent(
                mPlasticTree.Source, Tree_RowExpanded);

            mEventExceptionsCatcher.SetRowCollapsingEvent(
                mPlasticTree.Source, Tree_RowCollapsing);

            mEventExceptionsCatcher.SetRowDragStartedEvent(
                mPlasticTree.Tree, Tree_OnRowDragStarted);

            mEventExceptionsCatcher.SetRowDragOverEvent(
                mPlasticTree.Tree, Tree_OnRowDragOver);

            mEventExceptionsCatcher.SetRowDropEvent(
                mPlasticTree.Tree, Tree_RowDrop);

            // Created only after mPlasticTree and mCheckAllCheckbox are both set, since it holds
            // both.
            mSelectionActivator = new SelectionActivator(
                mPlasticTree.Tree, mCheckAllCheckbox,
                PlasticGui.WorkspaceWindow
                          .BuildGetNodeNameFunction.ForPendingChangeInfo());

            GridSplitter rowSplitter = Splitters.CreateHorizontalSplitter();
            mPendingMergeLinksArea = new PendingMergeLinksArea(
                rowSplitter, gridSplitterRowDefinition, mergeLinksRowDefinition);

            SetRow(mPlasticTree.Tree, 0);
            SetRow(rowSplitter, 1);
            SetRow(mPendingMergeLinksArea, 2);

            grid.Children.Add(mPlasticTree.Tree);
            grid.Children.Add(rowSplitter);
            grid.Children.Add(mPendingMergeLinksArea);

            return grid;
        }

        StackPanel BuildItemColumnHeaderPanel()
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            // Three-state so the header can show checked, unchecked or a mixed state over the
            // rows.
            mCheckAllCheckbox = Checkboxes.CreateThreeStateCheckBox(string.Empty);
            mCheckAllCheckbox.Classes.Add("embeddedInControl");

            mEventExceptionsCatcher.SetClickEvent(
                mCheckAllCheckbox, CheckClearAll_Click);

            TextBlock columnNameLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.PendingChanges));
            columnNameLabel.VerticalAlignment = VerticalAlignment.Center;

            panel.Children.Add(mCheckAllCheckbox);
            panel.Children.Add(columnNameLabel);

            return panel;
        }

        /// <summary>
        /// Passed to the cell renderer as a function, so each render reads the current
        /// configuration value rather than the one at construction.
        /// </summary>
        bool IsGroupInCategoriesOptionEnabled()
        {
            return PlasticGuiConfig.Get().Configuration.CommitGroupInCategories;
        }

        /// <summary>
        /// Only the upgrade-server code review error is absorbed: it is returned through
        /// upgradeServerError along with an empty list. Every other exception is rethrown, and the
        /// refresh then fails as a whole.
        /// </summary>
        static List<CodeReviewCommentInfo> LoadReviewsChangeToApply(
            WorkspaceInfo wkInfo, out Exception upgradeServerError)
        {
            upgradeServerError = null;

            try
            {
                return LoadPendingChangesRequestedInReview.FromCurrentBranch(wkInfo);
            }
            catch (Exception ex)
            {
                if (!ExceptionsHandler.IsUpgradeServerForNewCodeReviewError(ex))
                    throw;

                upgradeServerError = ex;
                return new List<CodeReviewCommentInfo>();
            }
        }

        /// <summary>
        /// Set and cleared only by FillTable; it is read directly without the lock.
        /// </summary>
        bool mbIsUpdating = false;
        Action mAfterUpdate;
        /// <summary>
        /// MinValue stands for no failed refresh so far.
        /// </summary>
        DateTime mDateTimeLastExceptionRaisedDuringRefresh = DateTime.MinValue;

        /// <summary>
        /// Guards mStatusResult only, the one field written by the worker thread and read through
        /// GetStatusResult.
        /// </summary>
        readonly object mSyncLock = new object();
        readonly bool mbIsSidePanel;
        readonly WorkspaceInfo mWkInfo;

        readonly PlasticWindow mParentWindow;
        readonly PlasticSplitView mLinkedTasksSplitView;
        /// <summary>
        /// Shared by the expand and collapse handlers and the tree's expand function.
        /// </summary>
        readonly ExpandedNodesCache mExpandedNodesCache = new ExpandedNodesCache();
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;
        readonly IChangelistMenuOperations mChangelistMenuOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly DelayedActionRunner mRunner;

        /// <summary>
        /// Replaced by each refresh's worker thread and read by most public methods, which need one
        /// completed FillTable first.
        /// </summary>
        PendingChangesTree mPendingChangesTree;
        SelectionActivator mSelectionActivator;

        IDictionary<MountPoint, IList<PendingMergeLink>> mPendingMergeLinks;
        WorkspaceStatusResult mStatusResult;
        IssueTrackerExtension mIssueTrackerExtension;

        CheckBox mCheckAllCheckbox;

        PlasticTree<PendingChangeInfo> mPlasticTree;
        LinkedTasksView mLinkedTasksView;
        PendingMergeLinksArea mPendingMergeLinksArea;
        DiffViewer mDiffViewer;

        /// <summary>
        /// FillTable calls exactly one of these after a successful load, based on whether changes
        /// or merge links exist.
        /// </summary>
        internal interface IShowContentView
        {
            void ShowEmptyStatePanel();
            void ShowContentPanel();
        }

        static readonly ILog mLog = LogManager.GetLogger("PendingChangesArea");
    }
}
