/*
 * Runs the branches query through a thread waiter, turns the results into rows that each keep
 * their repository, and then renders them with the saved display filters and the text filter. The
 * operation delegate writes mBranches, mConfig and the working branch. The after-operation
 * delegate reads those fields to fill the tree and the filters panel. The working branch is
 * guarded by a lock because it is also read and replaced outside a fill. UpdateView and
 * SwitchViewMode reuse the rows from the last fill without querying again, and they show nothing
 * until a fill has stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Help;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    /// <summary>
    /// Fills the branches tree from the current query on a background thread, as a flat list or as
    /// a tree of child branches under their parents, then applies the user filter and the text
    /// filter on the UI side. It also tells the tree which branch is the working one.
    /// </summary>
    internal class FillBranchesView
    {
        /// <summary>
        /// In List every branch is a root. In Tree a branch nests under its parent when the parent
        /// is among the rows shown.
        /// </summary>
        internal enum ViewMode
        {
            List,
            Tree
        }

        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText, bool showResetFilterButton);
        }

        internal interface IShowHiddenBranchesButton
        {
            bool IsChecked { get; set; }
        }

        /// <summary>
        /// True from the moment a fill starts until the finally block of its after-operation
        /// delegate.
        /// </summary>
        internal bool IsUpdating { get { return mbIsUpdating; } }

        internal FillBranchesView(
            WorkspaceInfo wkInfo,
            GuiHelp guiHelp,
            GuiHelpEvents guiHelpEvents,
            IShowContentView showContentView,
            IGetFilter getFilter,
            IGetQueryText getQueryText,
            IShowHiddenBranchesButton showHiddenBranchesButton)
        {
            mWkInfo = wkInfo;
            mGuiHelp = guiHelp;
            mGuiHelpEvents = guiHelpEvents;
            mShowContentView = showContentView;
            mGetFilter = getFilter;
            mGetQueryText = getQueryText;
            mShowHiddenBranchesButton = showHiddenBranchesButton;
        }

        /// <summary>
        /// Forwards to FillView and drops its result, so a skipped fill goes unnoticed here.
        /// </summary>
        internal void InitializeFiltersAndFillView(
            PlasticTree<BranchTreeNode> tree,
            IProgressControls progressControls,
            HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            List<IPlasticTreeNode> nodesToSelect,
            ViewMode viewMode,
            bool bShowHiddenBranches,
            bool? bNewShowHiddenBranches,
            DateFilter oldDateFilter,
            DateFilter newDateFilter)
        {
            FillView(tree, progressControls, helpPanel, filtersPanel, queryPanel, nodesToSelect,
                viewMode, bShowHiddenBranches, bNewShowHiddenBranches, oldDateFilter, newDateFilter);
        }

        /// <summary>
        /// Returns false when nothing was filled: a fill is running, or the user kept the display
        /// filters of another query. A toggle of the hidden branches runs the query of the new
        /// mode; a new date filter runs the default query limited to it.
        /// </summary>
        internal bool FillView(
            PlasticTree<BranchTreeNode> tree,
            IProgressControls progressControls,
            HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            List<IPlasticTreeNode> nodesToSelect,
            ViewMode viewMode,
            bool bShowHiddenBranches,
            bool? bNewShowHiddenBranches,
            DateFilter oldDateFilter,
            DateFilter newDateFilter)
        {
            // A call made while a fill runs is dropped, not queued.
            if (mbIsUpdating)
                return false;

            // Either change rewrites the query panel before the query text is read. For example,
            // bNewShowHiddenBranches null, a new date filter and bShowHiddenBranches true give the
            // hidden-branches query limited to that date filter.
            if (bNewShowHiddenBranches != null || newDateFilter != null)
            {
                bool bHidden = bNewShowHiddenBranches ?? bShowHiddenBranches;

                queryPanel.LoadQuery(QueryConstants.BuildQueryFromDateFilter(
                    bHidden ? QueryConstants.BuildHiddenBranchesQuery() : DEFAULT_QUERY,
                    newDateFilter));
            }

            string query = mGetQueryText.Get();

            // This is skipped on the first fill, because mConfig is still null, and on a
            // date-filter change. If the user declines the reset, the method returns false before
            // mbIsUpdating is set.
            if (mConfig != null && newDateFilter == null &&
                QueryViewsOperations.ShouldResetDisplayFilters(query, DEFAULT_QUERY, mConfig.BranchesViewFilters))
            {
                if (!FilterWarningDialog.UserWantsToResetFilters())
                    return false;

                ResetFilters(mWkInfo);
            }

            // Set before progress is shown and the waiter starts. Only the finally block below
            // clears it.
            mbIsUpdating = true;
            mViewMode = viewMode;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingMessage));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            // These locals are written by the operation delegate and read by the after-operation
            // delegate.
            QueryResult queryResult = null;
            List<ResolvedUser> availableUsers = new List<ResolvedUser>();
            ResolvedUser currentUser = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The configuration loads once, and only when there is a filters panel.
                    // Without one, mConfig stays null, and user names, saved filters and the reset
                    // prompt never apply.
                    if (mConfig == null && filtersPanel != null)
                    {
                        mConfig = WorkspaceUIConfiguration.Get(mWkInfo);
                        filtersPanel.SetWorkspaceUIConfiguration(mConfig);
                    }

                    // The new date filter is saved before the query runs.
                    if (mConfig != null && newDateFilter != null)
                    {
                        mConfig.BranchesViewFilters.DateFilter = newDateFilter;
                        mConfig.Save(mWkInfo);
                    }

                    queryResult = Plastic.API.FindQuery(mWkInfo, query);

                    // mBranches is replaced here. If the query throws, the rows from the previous
                    // fill remain.
                    mBranches = BuildBranchRows(queryResult);

                    if (mConfig != null)
                    {
                        availableUsers.AddRange(QueryViewsOperations.ResolveUsers(queryResult));

                        QueryViewsOperations.UpdateFilterUserNames(
                            mConfig, mConfig.BranchesViewFilters.UserFilter, availableUsers);

                        // The current user is resolved against the server of the first repository
                        // in the result.
                        currentUser = Plastic.API.GetCurrentUser(queryResult.RepInfos[0].Server);
                    }

                    WorkingObjectInfo workingObjectInfo =
                        QueryViewsOperations.CalculateWorkingObject(mWkInfo);

                    // Locked because GetWorkingBranch and UpdateWorkingObject touch the same
                    // field.
                    lock (mWorkingBranchLock)
                    {
                        mWorkingBranch = workingObjectInfo == null ?
                            null : workingObjectInfo.BranchInfo;
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        // On failure the exception is shown and the tree is left as it was. The
                        // finally block still hides progress and clears the flag.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        // The help event is recorded only when more than one branch was loaded.
                        if (mBranches.Count > 1)
                            mGuiHelpEvents.AddGuiEvent("branches-no-empty", DateTime.Now);

                        UpdateView(tree, nodesToSelect);

                        if (filtersPanel != null)
                        {
                            // The filters panel receives the resolved users, the current user,
                            // every loaded branch (not just the shown ones) and the working
                            // branch.
                            filtersPanel.SetData(
                                UserFilterModel.ToModel(availableUsers),
                                UserFilterModel.ToModel(currentUser),
                                BranchFilterModel.ToModel(
                                    mBranches.Select(b => b.BranchInfo).ToList(), GetWorkingBranch()),
                                BranchFilterModel.ToModel(GetWorkingBranch()),
                                null);

                            filtersPanel.LoadConfiguration();
                        }

                        ShowHelp.ForQueryView(
                            mWkInfo,
                            mGuiHelp,
                            ViewType.BranchesView,
                            mBranches.Count,
                            mGetFilter == null ? null : mGetFilter.Get().FilterString,
                            query,
                            helpPanel);
                    }
                    finally
                    {
                        // Clearing the flag in finally lets the next FillView run even if
                        // UpdateView or the filters panel throws.
                        progressControls.HideProgress();
                        mbIsUpdating = false;
                    }
                });

            // True means a fill was started. It finishes later, in the after-operation delegate.
            return true;
        }

        /// <summary>
        /// Shows the rows already loaded again, through the display filters and the text filter,
        /// as a list or a tree.
        /// </summary>
        internal void UpdateView(PlasticTree<BranchTreeNode> tree, List<IPlasticTreeNode> nodesToSelect)
        {
            // Display filters work on the branch objects. mConfig being null passes null filters
            // to FilterObjects.
            List<object> shown = QueryViewsOperations.FilterObjects(
                mBranches.Select(b => (object)b.BranchInfo).ToList(),
                null,
                mConfig == null ? null : mConfig.BranchesViewFilters);

            // Rows are kept in loaded order when their branch is among those FilterObjects
            // returned, compared through List.Contains.
            List<BranchRow> rows = mBranches.Where(b => shown.Contains(b.BranchInfo)).ToList();

            // The text filter travels with the tree. Without mGetFilter no text filter is applied.
            tree.FillItemsAndSelectRows(
                new BranchesTree(rows, mViewMode),
                nodesToSelect,
                mGetFilter == null ? null : mGetFilter.Get());
        }

        /// <summary>
        /// Changes only the layout of rows already loaded and runs no query.
        /// </summary>
        internal void SwitchViewMode(
            PlasticTree<BranchTreeNode> tree, ViewMode viewMode, List<IPlasticTreeNode> selection)
        {
            mViewMode = viewMode;
            UpdateView(tree, selection);
        }

        internal BranchInfo GetWorkingBranch()
        {
            lock (mWorkingBranchLock)
                return mWorkingBranch;
        }

        internal void UpdateWorkingObject(BranchInfo branchInfo, WorkspaceInfo wkInfo)
        {
            // Replaces the working branch under the same lock the fill uses. No refill happens
            // here.
            lock (mWorkingBranchLock)
                mWorkingBranch = branchInfo;
        }

        /// <summary>
        /// The count of loaded rows before display and text filters.
        /// </summary>
        internal int GetUnfilteredCount()
        {
            return mBranches.Count;
        }

        internal void ShowContentOrEmptyState(IEnumerable<IPlasticTreeNode> items)
        {
            if (mShowContentView == null)
                return;

            if (items.Any())
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            string query = mGetQueryText.Get();
            // Of the saved display filters only the user filter counts here. Any query text other
            // than DEFAULT_QUERY or the hidden-branches query also counts as a filter, and then
            // the reset button is offered.
            bool bHasFilters = !string.IsNullOrEmpty(mGetFilter.Get().FilterString) ||
                (mConfig != null && mConfig.BranchesViewFilters.UserFilter != null) ||
                (query != DEFAULT_QUERY && query != QueryConstants.BuildHiddenBranchesQuery());

            mShowContentView.ShowEmptyStatePanel(
                PlasticLocalization.GetString(bHasFilters ?
                    PlasticLocalization.Name.NoResultsConsiderResetFilters :
                    PlasticLocalization.Name.NoBranchesFound),
                bHasFilters);
        }

        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            // The text filter is cleared even when no configuration is loaded.
            mGetFilter.Clear();

            if (mConfig == null)
                return;

            // The saved date, branch and user filters are cleared and written back. The view is
            // not refilled here.
            mConfig.BranchesViewFilters.DateFilter = null;
            mConfig.BranchesViewFilters.BranchFilter = null;
            mConfig.BranchesViewFilters.UserFilter = null;
            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// Result and RepInfos are read as parallel arrays. For example, two repositories with 3
        /// and 2 branches give 5 rows, the first three carrying the first repository's spec.
        /// </summary>
        static List<BranchRow> BuildBranchRows(QueryResult queryResult)
        {
            List<BranchRow> result = new List<BranchRow>();

            for (int i = 0; i < queryResult.Result.Length; i++)
            {
                RepositorySpec repSpec = queryResult.RepInfos[i].GetRepSpec();

                foreach (BranchInfo branch in queryResult.Result[i])
                    result.Add(new BranchRow(branch, repSpec));
            }

            return result;
        }

        /// <summary>
        /// Pairs each branch with its repository, so the tree keys below can tell equal ids from
        /// different repositories apart.
        /// </summary>
        class BranchRow
        {
            internal readonly BranchInfo BranchInfo;
            internal readonly RepositorySpec RepSpec;

            internal BranchRow(BranchInfo branchInfo, RepositorySpec repSpec)
            {
                BranchInfo = branchInfo;
                RepSpec = repSpec;
            }
        }

        /// <summary>
        /// In tree mode a branch goes under its parent when the parent is listed too.
        /// </summary>
        class BranchesTree : IPlasticTree
        {
            internal BranchesTree(List<BranchRow> rows, ViewMode viewMode)
            {
                // Parents are looked up at insertion, so a child nests only if its parent came
                // earlier in this ordinal name order. For example, main sorts before main/task1,
                // so that child nests. A child whose name sorts before its parent's stays a root.
                foreach (BranchRow row in rows.OrderBy(r => r.BranchInfo.Name, StringComparer.Ordinal))
                {
                    BranchTreeNode parent = null;

                    if (viewMode == ViewMode.Tree)
                    {
                        // The key is the repository display string plus "/" plus the parent id. A
                        // missing parent leaves parent null, and the node becomes a root.
                        mNodes.TryGetValue(
                            row.RepSpec.ToDisplayString() + "/" + row.BranchInfo.ParentId, out parent);
                    }

                    BranchTreeNode node = new BranchTreeNode(parent, row.BranchInfo, row.RepSpec);
                    // A later row with the same key replaces the dictionary entry, but an earlier
                    // root stays in mRoots.
                    mNodes[row.RepSpec.ToDisplayString() + "/" + row.BranchInfo.Id] = node;

                    if (parent == null)
                        mRoots.Add(node);
                }
            }

            /// <summary>
            /// Only the top-level nodes are returned.
            /// </summary>
            public List<IPlasticTreeNode> GetNodes()
            {
                return mRoots;
            }

            readonly List<IPlasticTreeNode> mRoots = new List<IPlasticTreeNode>();
            readonly Dictionary<string, BranchTreeNode> mNodes = new Dictionary<string, BranchTreeNode>();
        }

        /// <summary>
        /// Starts empty, so UpdateView and GetUnfilteredCount work before the first fill.
        /// </summary>
        List<BranchRow> mBranches = new List<BranchRow>();
        /// <summary>
        /// Null until a fill runs with a filters panel.
        /// </summary>
        WorkspaceUIConfiguration mConfig;
        BranchInfo mWorkingBranch;
        ViewMode mViewMode;
        bool mbIsUpdating;

        readonly object mWorkingBranchLock = new object();
        readonly WorkspaceInfo mWkInfo;
        readonly GuiHelp mGuiHelp;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly IShowContentView mShowContentView;
        readonly IGetFilter mGetFilter;
        readonly IGetQueryText mGetQueryText;
        readonly IShowHiddenBranchesButton mShowHiddenBranchesButton;

        /// <summary>
        /// Compared with the query text to decide on the reset prompt and on the empty-state
        /// message.
        /// </summary>
        const string DEFAULT_QUERY = "find branch";
    }
}
