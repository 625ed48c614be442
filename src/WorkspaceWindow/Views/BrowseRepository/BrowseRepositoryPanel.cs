/*
 * Shows a repository's tree at a chosen changeset, with a refresh button, an optional search field
 * and context-menu operations on the selected revisions. UpdateInfo stores the repository and
 * changeset and calls Refresh while the panel is visible. Refresh hands the load to
 * FillBrowseRepositoryView, which calls back through IUpdateView.UpdateTree with the loaded tree
 * and through UpdateBranches to redraw branch text. Expanded rows are tracked in an
 * ExpandedPathsCache given to the tree definition, and expanding a row queues branch loads for its
 * children. The menu, open and external-tool operations all read the current selection through
 * BrowseRepositoryViewTreeSelection, and every event handler is registered through one
 * EventExceptionsCatcher and removed again in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using static AppUiFramework.DataGrid.CellPanels.PlasticTableCellBuilder;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;

using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Search;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Items.SaveTree;
using PlasticGui.WorkspaceWindow.Open;

using PlasticAvalonia.Ui;
using PlasticAvalonia.Diff;

using Codice.Client.BaseCommands;

using ImagesAvalonia.ImageDiff;

namespace PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository
{
    /// <summary>
    /// Grid that holds the docked button bar and tree, plus any search results control; it
    /// implements the callback interfaces so the menu, the search and the fill helper can call back
    /// into it.
    /// </summary>
    internal class BrowseRepositoryPanel :
        Grid,
        IRefreshableView,
        FillBrowseRepositoryView.IUpdateView,
        IBrowseRepositoryViewMenuOperations,
        IExternalToolsMenuOperations,
        IOpenMenuOperations,
        IItemsNavigator,
        ItemSearch.IShowSearchResults,
        IFilesFilterPatternsMenuOperations,
        IDisposable
    {
        internal TreeDataGrid Tree { get { return mItemsTree.Tree; } }
        internal ContextMenu Menu { get { return mBrowseRepositoryViewMenu.Menu; } }
        internal Button RefreshButton { get { return mRefreshButton; } }

        /// <summary>
        /// The order of assignments matters: BuildComponents reads mNotifyStatusBar, mbShowSearch,
        /// mWkInfo and mExpandedPathsCache, so each must be set before it runs.
        /// </summary>
        internal BrowseRepositoryPanel(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            string embeddedBrowseFeatureEventName = null,
            bool bShowSearch = true,
            bool bIsSingleColumnMode = false)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mOverlappedView = overlappedView;
            mNotifyStatusBar = notifyStatusBar;

            mEmbeddedBrowseFeatureEventName = embeddedBrowseFeatureEventName;
            mbShowSearch = bShowSearch;

            // Created before BuildComponents because the tree's expand-root function is built from
            // this instance; reordering would hand it null.
            mExpandedPathsCache = new ExpandedPathsCache();

            BuildComponents(bIsSingleColumnMode);

            // Built after BuildComponents; the panel itself serves all four operation interfaces
            // the menu receives.
            mBrowseRepositoryViewMenu = new BrowseRepositoryViewMenu(
                wkInfo, this, this, this, this);

            // The panel-level key handler only serves the search shortcut, so it is hooked only
            // when search is shown; Dispose unhooks it under the same condition.
            if (mbShowSearch)
            {
                mEventExceptionsCatcher.SetKeyDownEvent(
                    this, BrowseRepositoryPanel_KeyDown);
            }
        }

        /// <summary>
        /// The new repository and changeset are stored even while hidden, so the next Refresh, such
        /// as a refresh-button click, loads them.
        /// </summary>
        internal void UpdateInfo(
            RepositorySpec repSpec,
            long csetId)
        {
            mRepSpec = repSpec;
            mCsetId = csetId;

            if (!IsVisible)
                return;

            Refresh();
        }

        /// <summary>
        /// Resets the target so Refresh returns early until UpdateInfo is called again; the rows
        /// already shown are not cleared here.
        /// </summary>
        internal void Clear()
        {
            mRepSpec = null;
            mCsetId = 0L;
        }

        /// <summary>
        /// Opens a separate browse view for the given changeset in the overlapped view, reusing
        /// this panel's workspace, window, updaters and status bar.
        /// </summary>
        internal void OpenInOverlappedView(
            RepositorySpec repSpec,
            long csetId)
        {
            DynamicViewHandler.ShowBrowseRepositoryView(
                mWkInfo, mWindow,
                mPendingChangesUpdater, mIncomingChangesUpdater, mShelvedChangesUpdater,
                repSpec,
                mOverlappedView,
                csetId,
                "BranchExplorerView",
                mNotifyStatusBar);
        }

        /// <summary>
        /// Refresh is ignored while a load runs; UpdateTree makes up for this by reloading when the
        /// finished load was for a different changeset. With no repository set there is nothing to
        /// load.
        /// </summary>
        public void Refresh()
        {
            if (mFillBrowseRepositoryView.IsUpdating)
                return;

            if (mRepSpec == null)
                return;

            // The feature-use event is tracked on every refresh, and only when a name was given to
            // the constructor.
            if (!string.IsNullOrEmpty(mEmbeddedBrowseFeatureEventName))
            {
                TrackFeatureUseEvent.For(mRepSpec, mEmbeddedBrowseFeatureEventName);
            }

            mFillBrowseRepositoryView.FillView(
                mWkInfo, mRepSpec, mCsetId, this, mProgressControls);
        }

        /// <summary>
        /// Removes each handler registered in the constructor, BuildComponents and
        /// CreateButtonsArea, mirroring the same mbShowSearch condition; mItemSearch is null when
        /// search is hidden.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (mItemSearch != null)
                mItemSearch.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);

            mEventExceptionsCatcher.UnsetRowExpandingEvent(mItemsTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.UnsetRowCollapsingEvent(mItemsTree.Source, Tree_RowCollapsing);

            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mItemsTree.Tree, Tree_DoubleTapped);
            mEventExceptionsCatcher.RemoveHandler(
                mItemsTree.Tree, ContextRequestedEvent, BrowseRepositoryTree_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mItemsTree.Tree, BrowseRepositoryTree_KeyDown);

            if (mbShowSearch)
            {
                mEventExceptionsCatcher.UnsetKeyDownEvent(this, BrowseRepositoryPanel_KeyDown);
            }

            mBrowseRepositoryViewMenu.Dispose();
            mItemsTree.Dispose();
        }

        void FillBrowseRepositoryView.IUpdateView.UpdateTree(
            TreeContent treeContent,
            BrowseRepositoryTree browseRepositoryTree)
        {
            // A load started for an earlier changeset can finish after the user picked another
            // one, whose refresh was ignored while it ran; its result is dropped so a stale tree
            // doesn't replace the current view, and the picked changeset is loaded instead.
            if (treeContent.ChangesetId != mCsetId)
            {
                Refresh();
                return;
            }

            // Kept for NavigateTo, which searches from this tree's root node.
            mBrowseRepositoryTree = browseRepositoryTree;

            // Replaces the initial workspace-based search provider with one built from the loaded
            // content; the null-conditional covers panels built without search.
            mItemSearch?.SetSearchProvider(
                new SelectorContentSearchProvider(treeContent));

            // No rows are passed for selection, so the refilled tree starts without a carried-over
            // selection.
            mItemsTree.FillItemsAndSelectRows(
                browseRepositoryTree, null, null);

            // Starts loading the branch lookups queued so far, passing this panel as the view to
            // update.
            mFillBrowseRepositoryView.LoadQueuedBranches(this);
        }

        void FillBrowseRepositoryView.IUpdateView.UpdateBranches()
        {
            // Branch names arrive after the tree is shown, so only the branch column of rows
            // currently realized is rewritten.
            RedrawBranchColumnInRealizedRows(mItemsTree.Tree);
        }

        /// <summary>
        /// Group info for the menu is built from every selected node together with the workspace
        /// info.
        /// </summary>
        SelectedBrowseRepositoryGroupInfo IBrowseRepositoryViewMenuOperations
            .GetSelectedBrowseRepositoryGroupInfo()
        {
            return SelectedBrowseRepositoryGroupInfo.BuildFromSelection(
                BrowseRepositoryViewTreeSelection.GetSelectedNodes(mItemsTree), mWkInfo);
        }

        void IOpenMenuOperations.Open()
        {
            OpenRevisionOperation.Open(
                    BrowseRepositoryViewTreeSelection.GetSelectedRepositorySpecs(mItemsTree),
                    BrowseRepositoryViewTreeSelection.GetSelectedTreeNodes(mItemsTree));
        }

        /// <summary>
        /// As async void, an exception here would reach no caller, so it is caught and handed to
        /// ExceptionsHandler. A null path from the picker returns without opening anything.
        /// </summary>
        async void IOpenMenuOperations.OpenWith()
        {
            try
            {
                string path = await FileSystemOperation.GetExePath(
                    mWindow, null, "", false);

                if (path == null)
                    return;

                OpenRevisionOperation.OpenWith(
                    BrowseRepositoryViewTreeSelection.GetSelectedRepositorySpecs(mItemsTree),
                    path,
                    BrowseRepositoryViewTreeSelection.GetSelectedTreeNodes(mItemsTree));
            }
            catch (System.Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void IOpenMenuOperations.OpenWithCustom(string exePath, string args)
        {
            OpenRevisionOperation.OpenWith(
                BrowseRepositoryViewTreeSelection.GetSelectedRepositorySpecs(mItemsTree),
                    exePath,
                    BrowseRepositoryViewTreeSelection.GetSelectedTreeNodes(mItemsTree),
                    args);
        }

        void IOpenMenuOperations.OpenInExplorer() { }

        /// <summary>
        /// Works on the single selected node; the suggested file name is derived from the item name
        /// and the revision's changeset, then the save runs with this panel's progress controls.
        /// </summary>
        async void IBrowseRepositoryViewMenuOperations.SaveRevisionAs()
        {
            try
            {
                string saveDialogTitle = PlasticLocalization
                    .GetString(PlasticLocalization.Name.SelectFileToSaveRevision);

                BrowseRepositoryTreeNode selectedNode =
                    BrowseRepositoryViewTreeSelection.GetSelectedNode(mItemsTree);

                string defaultFileName = DefaultRevisionName.Get(
                    selectedNode.Node.Name, selectedNode.Node.RevInfo.Changeset);

                string revisionFilePath = await FileSystemOperation.GetSaveDestinationPath(
                    mWindow, saveDialogTitle,
                    defaultFileName, "", "", null);

                SaveRevisionOperation.SaveRevision(
                    selectedNode.RepSpec,
                    revisionFilePath,
                    selectedNode.Node.RevInfo,
                    mProgressControls);
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Diffs the selected revision against its previous one, using its revision id, item id and
        /// changeset, with the text and image diff launchers supplied here.
        /// </summary>
        void IBrowseRepositoryViewMenuOperations.DiffWithPrevious()
        {
            BrowseRepositoryTreeNode selectedNode =
                BrowseRepositoryViewTreeSelection.GetSelectedNode(mItemsTree);

            DiffOperation.DiffWithPrevious(
                mWkInfo,
                selectedNode.RepSpec,
                selectedNode.Node.Name,
                null,
                selectedNode.Node.RevInfo.Id,
                selectedNode.Node.RevInfo.ItemId,
                selectedNode.Node.RevInfo.Changeset,
                mProgressControls,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Opens the history view for the selected node's revision inside the overlapped view.
        /// </summary>
        void IBrowseRepositoryViewMenuOperations.ShowHistory()
        {
            BrowseRepositoryTreeNode selectedNode =
                    BrowseRepositoryViewTreeSelection.GetSelectedNode(mItemsTree);

            // The root node has an empty relative path, so it is shown as "/"; any other path,
            // such as "/src/a.cs", is passed unchanged.
            string path = selectedNode.RelativePath == string.Empty ?
                "/" : selectedNode.RelativePath;

            DynamicViewHandler.ShowHistoryDynamicView(
                mWkInfo,
                selectedNode.RepSpec,
                mWindow,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mOverlappedView,
                selectedNode.Node.RevInfo,
                selectedNode.Node.Name,
                path,
                mNotifyStatusBar);
        }

        /// <summary>
        /// Runs the tool on every selected revision, with the workspace client path as context.
        /// </summary>
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            OpenRevisionOperation.LaunchExternalToolOnRevisions(
                    BrowseRepositoryViewTreeSelection.GetSelectedRepositorySpecs(mItemsTree),
                    mWkInfo.ClientPath,
                    BrowseRepositoryViewTreeSelection.GetSelectedTreeNodes(mItemsTree),
                    tool);
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        /// <summary>
        /// An empty selection, or any directory in it, yields FilesAndDirectories. Example: two
        /// selected files give Files, while a file plus a directory gives FilesAndDirectories.
        /// </summary>
        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            var nodes = BrowseRepositoryViewTreeSelection.GetSelectedNodes(mItemsTree);

            if (nodes.Count == 0 || SelectedBrowseRepositoryGroupInfo.HasDirectories(nodes))
                return ExternalTool.ExternalToolTarget.FilesAndDirectories;

            return ExternalTool.ExternalToolTarget.Files;
        }

        void IFilesFilterPatternsMenuOperations.AddFilesFilterPatterns(
            FilterTypes type, FilterActions action, FilterOperationType operation)
        {
            // Rules are generated from the relative paths of the selected nodes, together with the
            // workspace client path and the chosen action and operation.
            string[] filters = FilterRulesGenerator.GenerateRules(
                GetSelectedPaths(),
                mWkInfo.ClientPath,
                action,
                operation);

            // The confirmation dialog allows removing rules only when the operation is Add.
            bool bCanRemove = operation == FilterOperationType.Add;

            FilterRulesConfirmationData filterRulesConfirmationData =
                FilterRulesConfirmationDialog.AskForConfirmation(
                    mWindow, filters, bCanRemove, true);

            AddFilesFilterPatternsOperation.Run(
                mWkInfo,
                mWindow.WorkspacePanel.WorkspaceView,
                type,
                operation,
                filterRulesConfirmationData,
                mPendingChangesUpdater);
        }

        bool IItemsNavigator.NavigateTo(string path)
        {
            // Before the first fill there is nothing to find: mBrowseRepositoryTree is only
            // assigned in UpdateTree.
            if (mBrowseRepositoryTree == null)
                return false;

            // Selection and expansion are done by FindAndSelectPath; the tree takes focus only
            // when the path was found, and the result tells the search whether navigation worked.
            var isFound = BrowseRepositoryViewTreeSelection.FindAndSelectPath(
                path, mItemsTree.Tree, mBrowseRepositoryTree.GetRootNode());
            if (isFound)
                mItemsTree.Tree.Focus();

            return isFound;
        }

        /// <summary>
        /// Search results are added as another child of this Grid, so they share its single cell
        /// with the docked panel.
        /// </summary>
        void ItemSearch.IShowSearchResults.ShowSearchResults(Control resultsControl)
        {
            Children.Add(resultsControl);
        }

        /// <summary>
        /// Relative paths of the selected nodes, in the order the selection returns them, used to
        /// build filter rules.
        /// </summary>
        private List<string> GetSelectedPaths()
        {
            return BrowseRepositoryViewTreeSelection
                .GetSelectedNodes(mItemsTree)
                .Select(node => node.RelativePath)
                .ToList();
        }

        private void RefreshButton_Click(object sender, System.EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// While a load is running, expanding the root is ignored: its path is not recorded and no
        /// branch loads are queued for it.
        /// </summary>
        private void Tree_RowExpanding(object sender, RowEventArgs e)
        {
            var expandedNode = (BrowseRepositoryTreeNode)e.Row.Model;

            if (mFillBrowseRepositoryView.IsUpdating &&
                BrowseRepositoryTreeNode.IsRootNode(expandedNode.RelativePath))
            {
                return;
            }

            // Recording the path lets the cache given to the tree definition's expand-root
            // function know this row is expanded.
            mExpandedPathsCache.AddExpandedPath(expandedNode.RelativePath);

            // Only direct children are queued; QueueBranchLoadIfNecessary decides for each child
            // whether a lookup is needed, then one load call processes the queue.
            foreach (var childNode in expandedNode.Children)
            {
                BrowseRepositoryTree.QueueBranchLoadIfNecessary(childNode);
            }
            mFillBrowseRepositoryView.LoadQueuedBranches(this);
        }

        private void Tree_RowCollapsing(object sender, RowEventArgs e)
        {
            var expandedNode = (BrowseRepositoryTreeNode)e.Row.Model;
            // Only the collapsed row's own path is removed; paths of expanded descendants stay in
            // the cache.
            mExpandedPathsCache.RemoveExpandedPath(expandedNode.RelativePath);
        }

        private void Tree_DoubleTapped(object sender, RoutedEventArgs args)
        {
            // ProcessDataGridEvent decides whether the tap hit a row and then calls
            // OnItemsTreeDoubleTapped.
            ProcessDataGridEvent.DoubleTapped(
                mItemsTree.Tree,
                OnItemsTreeDoubleTapped,
                args);
        }

        private void BrowseRepositoryPanel_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            // With search hidden there is no search field to focus, so the key is left for other
            // handlers.
            if (mItemSearch == null)
                return;

            if (!GetPlasticShortcut.ForSearch().Matches(keyEvent))
                return;

            // Marked handled so the shortcut is not processed further, then the whole search text
            // is selected and focused.
            keyEvent.Handled = true;
            mItemSearch.SelectAllAndFocus(true);
        }

        private void BrowseRepositoryTree_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mItemsTree.Tree,
                mBrowseRepositoryViewMenu,
                (Control)sender,
                e);
        }

        private void BrowseRepositoryTree_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            // Handled mirrors the menu's result, so keys the menu does not use keep routing.
            keyEvent.Handled = mBrowseRepositoryViewMenu.ProcessKeyEvent(
                keyEvent);
        }

        /// <summary>
        /// Opens a revision only when exactly one node is selected and it is not a directory;
        /// empty, multiple or directory selections do nothing.
        /// </summary>
        private void OnItemsTreeDoubleTapped()
        {
            var selection = BrowseRepositoryViewTreeSelection
                .GetSelectedNodes(mItemsTree);

            if (selection.Count != 1)
                return;

            var selectedNodeAndRepSpec = selection[0];

            if (BrowseRepositoryInfoView.IsDirectory(selectedNodeAndRepSpec.Node))
                return;

            OpenRevisionOperation.OpenRevision(
                selectedNodeAndRepSpec.RepSpec,
                selectedNodeAndRepSpec.Node);
        }

        private static void RedrawBranchColumnInRealizedRows(TreeDataGrid tree)
        {
            // There is nothing to redraw until the tree has a rows presenter.
            if (tree.RowsPresenter == null)
                return;

            foreach (var realizedElement in tree.RowsPresenter.GetRealizedElements())
            {
                if (realizedElement == null)
                    continue;

                var rowIndex = ((TreeDataGridRow)realizedElement).RowIndex;

                // Rows without a cell at the branch column index are skipped.
                var branchColumnCell = tree.TryGetCell(BRANCH_COLUMN_INDEX, rowIndex);
                if (branchColumnCell == null)
                {
                    continue;
                }

                BrowseRepositoryTreeNode branchChangesetNode = (BrowseRepositoryTreeNode)
                    DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(tree, rowIndex);

                // The cell's text panel is looked up in its visual tree; a cell without one is
                // left unchanged.
                var cellPanelWithText = branchColumnCell.FindDescendantOfType<ICellPanelWithText>();
                if (cellPanelWithText == null)
                    continue;

                // Sets the text from the node's revision and repository, passing along the
                // localized GettingBranch text.
                cellPanelWithText.SetText(
                    BrowseRepositoryInfoView.GetColumnText(
                        branchChangesetNode.Node,
                        branchChangesetNode.RepSpec,
                        PlasticLocalization.GetString(PlasticLocalization.Name.GettingBranch)));
            }
        }

        /// <summary>
        /// Single-column mode picks the path-only column set, hides the headers and uses a separate
        /// tree name; otherwise the full columns are built. The tree allows multiple selection.
        /// </summary>
        private void BuildComponents(bool bIsSingleColumnMode)
        {
            mItemsTree = new PlasticTree<BrowseRepositoryTreeNode>(
                bIsSingleColumnMode ?
                    BrowseRepositoryTreeDefinition.BuildSinglePathColumn() :
                    BrowseRepositoryTreeDefinition.BuildColumns(),
                BrowseRepositoryTreeDefinition.BuildCellRenderFunction(),
                BrowseRepositoryTreeDefinition.BuildSearchValueFunction(),
                BrowseRepositoryTreeDefinition.BuildExpandRootFunction(mExpandedPathsCache),
                null,
                null,
                new BrowseRepositoryTreeDefinition.EqualityComparer(),
                BrowseRepositoryTreeDefinition.BuildColumnComparers(),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoDataAvailable),
                true,
                bIsSingleColumnMode ? "BrowseRepositoryTreeSingleColumn" : "BrowseRepositoryTree",
                new Thickness(0, 1, 0, 0),
                null,
                null);

            mItemsTree.Tree.ShowColumnHeaders = !bIsSingleColumnMode;

            // Expand and collapse events come from the tree's source, while tap, context-menu and
            // key events come from the control itself.
            mEventExceptionsCatcher.SetRowExpandingEvent(
                mItemsTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.SetRowCollapsingEvent(
                mItemsTree.Source, Tree_RowCollapsing);

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mItemsTree.Tree, Tree_DoubleTapped);
            mEventExceptionsCatcher.AddHandler(
                mItemsTree.Tree, ContextRequestedEvent, BrowseRepositoryTree_ContextRequested);
            mEventExceptionsCatcher.SetKeyDownEvent(
                mItemsTree.Tree, BrowseRepositoryTree_KeyDown);

            Panel buttonsArea = CreateButtonsArea();

            // The overlay wraps the tree so progress can be shown over it during loads.
            OverlayProgressControl overlayProgressControl = new(mItemsTree.Tree);

            DockPanel dockPanel = new();
            // The button bar docks to the top; added last, the overlay fills the remaining space
            // by default.
            DockPanel.SetDock(buttonsArea, Dock.Top);

            dockPanel.Children.Add(buttonsArea);
            dockPanel.Children.Add(overlayProgressControl);

            Children.Add(dockPanel);

            // Built last, once the overlay and mRefreshButton exist; the refresh button is one of
            // the controls these progress controls receive.
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar, overlayProgressControl, new Control[] { mRefreshButton });
        }

        /// <summary>
        /// Creates the refresh button and, when search is enabled, the search field; both are
        /// placed in a dock panel that does not stretch its last child.
        /// </summary>
        private Panel CreateButtonsArea()
        {
            DockPanel result = new() { LastChildFill = false };

            mRefreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Refresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.Refresh), 18);
            mRefreshButton.Margin = new Thickness(5);

            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            // Without search only the refresh button is added and mItemSearch stays null, which
            // the other handlers check.
            if (!mbShowSearch)
            {
                result.AddChildren(null, mRefreshButton, null);
                return result;
            }

            // The search starts with a workspace-based provider; UpdateTree swaps in one built
            // from the loaded changeset content.
            mItemSearch = ItemSearch.BuildForBrowseRepositoryView(
                new CmSearchResultPathResolver(), this, mWkInfo);
            mItemSearch.SetItemsNavigator(this);
            mItemSearch.SetSearchProvider(new WorkspaceTreeSearchProvider(mWkInfo));
            mItemSearch.SearchField.Margin = new Thickness(5);

            result.AddChildren(
                null, mRefreshButton, null,
                mItemSearch.SearchField,
                null);

            return result;
        }

        /// <summary>
        /// Column index of the branch text redrawn by RedrawBranchColumnInRealizedRows.
        /// </summary>
        private const int BRANCH_COLUMN_INDEX = 3;

        private readonly WorkspaceInfo mWkInfo;
        private readonly PlasticWindow mWindow;
        private readonly IPendingChangesUpdater mPendingChangesUpdater;
        private readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        private readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        private readonly OverlappedView mOverlappedView;
        private readonly NotifyStatusBar mNotifyStatusBar;
        private readonly BrowseRepositoryViewMenu mBrowseRepositoryViewMenu;
        private readonly ExpandedPathsCache mExpandedPathsCache;
        private readonly string mEmbeddedBrowseFeatureEventName;
        private readonly bool mbShowSearch;

        /// <summary>
        /// Target set by UpdateInfo and reset by Clear; Refresh loads it, and UpdateTree compares a
        /// finished load's changeset against mCsetId.
        /// </summary>
        private long mCsetId;
        RepositorySpec mRepSpec;
        /// <summary>
        /// Null until the first UpdateTree, which NavigateTo checks.
        /// </summary>
        private BrowseRepositoryTree mBrowseRepositoryTree;

        /// <summary>
        /// Assigned during BuildComponents and CreateButtonsArea rather than in field initializers;
        /// mItemSearch stays null when search is hidden.
        /// </summary>
        private Button mRefreshButton;
        private ItemSearch mItemSearch;
        private PlasticTree<BrowseRepositoryTreeNode> mItemsTree;
        private IProgressControls mProgressControls;

        /// <summary>
        /// Holds the load state; its IsUpdating flag guards both Refresh and root expansion.
        /// </summary>
        private readonly FillBrowseRepositoryView mFillBrowseRepositoryView = new();

        /// <summary>
        /// Initialized with the field so it already exists when the constructor's BuildComponents
        /// registers handlers; every registration has a matching removal in Dispose.
        /// </summary>
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
