/*
 * Loads the shelves view in two phases. FillView runs the query through a background waiter and
 * keeps the rows, reversed, together with the branches, repository spec, current user and
 * workspace UI configuration; its after-operation delegate then fills the shelves list, the
 * filters panel and the query panel. UpdateView filters the kept rows again with the saved display
 * filters, without a new query. The default filter state is the current user only: ResetFilters
 * writes it, and HasFiltersApplied treats it as no filter when choosing the empty-state text and
 * whether to show the reset button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves
{
    internal class FillShelvesView
    {
        /// <summary>
        /// Query rows kept before display filtering, in the reverse of the order FindQuery
        /// returned.
        /// </summary>
        private List<object> mShelves = new List<object>();
        private List<BranchInfo> mBranches = new List<BranchInfo>();

        private WorkspaceUIConfiguration mConfig;
        private RepositorySpec mRepSpec;
        /// <summary>
        /// Set by each fill, null until one resolves it; ResetFilters and IsCurrentUserFilter read
        /// it later.
        /// </summary>
        private ResolvedUser mCurrentUser;

        /// <summary>
        /// Prevents overlapping fills; cleared only in the after-operation finally.
        /// </summary>
        private bool mbIsUpdating;

        internal bool IsUpdating => mbIsUpdating;

        private readonly IGetQueryText mGetQueryText;
        private readonly IGetFilter mGetFilter;
        private readonly IShowContentView mShowContentView;

        internal FillShelvesView(
            IGetQueryText getQueryText,
            IGetFilter getFilter,
            IShowContentView showContentView)
        {
            mGetQueryText = getQueryText;
            mGetFilter = getFilter;
            mShowContentView = showContentView;
        }

        /// <summary>
        /// Returns nothing, so a declined reset or a fill already running ends the call without any
        /// sign.
        /// </summary>
        internal void FillView(
            ShelvesList shelvesList,
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            ChangesetInfo shelveToSelect)
        {
            string query = mGetQueryText.Get();
            // When ShouldResetDisplayFilters says so for this query and the saved filters, the
            // user is asked; declining aborts, accepting clears all three filters and saves them.
            if (mConfig != null
                && QueryViewsOperations.ShouldResetDisplayFilters(query, "find shelves", mConfig.ShelvesViewFilters))
            {
                if (!FilterWarningDialog.UserWantsToResetFilters())
                    return;

                mConfig.ShelvesViewFilters.DateFilter = null;
                mConfig.ShelvesViewFilters.BranchFilter = null;
                mConfig.ShelvesViewFilters.UserFilter = null;
                mConfig.Save(wkInfo);
            }

            // Checked after the reset prompt, so an accepted reset is saved even when the fill is
            // then skipped.
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.ProgressFillShelves));

            // The worker delegate does the querying; the after-operation delegate runs next and
            // sees any exception from the worker through waiter.Exception.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            List<ResolvedUser> availableUsers = new();

            WorkingObjectInfo workingObjectInfo = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Loaded on the first fill and reused by later fills of this instance.
                    if (mConfig == null)
                    {
                        mConfig = WorkspaceUIConfiguration.Get(wkInfo);

                        filtersPanel.SetWorkspaceUIConfiguration(mConfig);
                    }

                    QueryResult queryResult = Plastic.API.FindQuery(wkInfo, query);

                    mShelves = queryResult.RepInfos.Length == 1
                        ? ViewQueryResult.BuildRepObjectInfos(queryResult)
                        : ViewQueryResult.BuildExtendedRepObjectInfos(queryResult);
                    // Reverses the list in place, so the shelf FindQuery returned last comes
                    // first.
                    mShelves.Reverse();

                    // One repository gives a shared spec; several give null, and each extended row
                    // holds its own spec.
                    mRepSpec = queryResult.RepInfos.Length == 1
                        ? queryResult.RepInfos[0].GetRepSpec()
                        : null;

                    if (mConfig != null)
                    {
                        availableUsers.AddRange(QueryViewsOperations.ResolveUsers(queryResult));

                        QueryViewsOperations.UpdateFilterUserNames(
                            mConfig,
                            mConfig.ShelvesViewFilters.UserFilter,
                            availableUsers);

                        // With several repositories mRepSpec is null, so the workspace root
                        // repository's server is asked for the current user.
                        mCurrentUser = Plastic.API.GetCurrentUser(
                            mRepSpec?.Server ?? Plastic.API.GetRootRepositoryInfo(wkInfo.ClientPath).Server);
                    }

                    mBranches = QueryViewsOperations.LoadBranchesFromQueryResult(queryResult);

                    // A null working object ends the worker before the working-branch filter or
                    // the branch names are updated.
                    workingObjectInfo = QueryViewsOperations.CalculateWorkingObject(wkInfo);
                    if (workingObjectInfo == null)
                        return;

                    UpdateWorkingBranchInBranchFilter(workingObjectInfo.BranchInfo, wkInfo);

                    UpdateFilterBranchNames(mConfig, mBranches);
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        // On failure nothing is refilled, while the finally still hides progress
                        // and clears the busy flag.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        UpdateView(
                            shelvesList,
                            shelveToSelect);

                        // Users and the current user come from the worker; both branch arguments
                        // use the working branch, which is null when none was found.
                        filtersPanel.SetData(
                            UserFilterModel.ToModel(availableUsers),
                            UserFilterModel.ToModel(mCurrentUser),
                            BranchFilterModel.ToModel(mBranches, workingObjectInfo?.BranchInfo),
                            BranchFilterModel.ToModel(workingObjectInfo?.BranchInfo),
                            /*posDateFilter*/null);

                        filtersPanel.LoadConfiguration();

                        // Rewrites the query panel from the saved date filter so its text matches
                        // the date filter in use.
                        if (mConfig.ShelvesViewFilters.DateFilter != null)
                        {
                            queryPanel.LoadQuery(QueryConstants.BuildQueryFromDateFilter(
                                /*findQuery*/"find shelves",
                                mConfig.ShelvesViewFilters.DateFilter));
                        }
                    }
                    finally
                    {
                        progressControls.HideProgress();

                        mbIsUpdating = false;
                    }
                });
        }

        /// <summary>
        /// Filters the kept rows and hands them to the list with the current filter and the
        /// single-repository spec; when a shelf is given, it clears the selection and selects that
        /// shelf.
        /// </summary>
        internal void UpdateView(
            ShelvesList shelvesList,
            ChangesetInfo shelveToSelect = null)
        {
            List<object> filteredShelves = QueryViewsOperations.FilterObjects(
                mShelves, mBranches, mConfig?.ShelvesViewFilters);

            shelvesList.Fill(
                filteredShelves,
                mGetFilter.Get(),
                mRepSpec);

            if (shelveToSelect != null)
            {
                shelvesList.ClearSelection();
                shelvesList.SelectShelve(shelveToSelect);
            }
        }

        /// <summary>
        /// Example: with no rows, the plain "find shelves" query, empty filter text, no date or
        /// branch filter and a current-user filter, the text is NoShelvesCreated with no reset
        /// button; any other query or filter state gives NoShelvesFound with the button.
        /// </summary>
        internal void ShowContentOrEmptyState(IEnumerable<object> items)
        {
            if (items.Count() > 0)
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            bool isDefaultQuery = mGetQueryText.Get() == "find shelves";
            bool showResetFilterButton = HasFiltersApplied() || !isDefaultQuery;

            mShowContentView.ShowEmptyStatePanel(
                showResetFilterButton ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoShelvesFound) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoShelvesCreated),
                showResetFilterButton);
        }

        /// <summary>
        /// Returns to the default state: filter text cleared, no date or branch filter, and a user
        /// filter holding only the current user under the current-user filter name, then saves. If
        /// no user was resolved, that list holds a single null entry.
        /// </summary>
        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            mGetFilter.Clear();

            if (mConfig == null)
                return;

            mConfig.ShelvesViewFilters.DateFilter = null;
            mConfig.ShelvesViewFilters.BranchFilter = null;
            mConfig.ShelvesViewFilters.UserFilter = new UserFilter(
                new List<SEID> { mCurrentUser?.User },
                PlasticLocalization.GetString(PlasticLocalization.Name.CurrentUserFilterName));
            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// Counts filter text, any date or branch filter, and any user filter other than the
        /// current-user one, so a null user filter also counts as applied.
        /// </summary>
        private bool HasFiltersApplied()
        {
            if (!string.IsNullOrEmpty(mGetFilter.Get().FilterString))
                return true;

            if (mConfig == null)
                return false;

            if (mConfig.ShelvesViewFilters.DateFilter != null)
                return true;

            if (mConfig.ShelvesViewFilters.BranchFilter != null)
                return true;

            if (!IsCurrentUserFilter(mConfig.ShelvesViewFilters.UserFilter))
                return true;

            return false;
        }

        /// <summary>
        /// True only for a filter with exactly one SEID equal to the current user and named with
        /// the localized current-user name; false whenever the filter or the current user is null.
        /// </summary>
        private bool IsCurrentUserFilter(UserFilter filter)
        {
            if (filter == null)
                return false;

            if (mCurrentUser == null)
                return false;

            if (filter.Seids.Count != 1)
                return false;

            if (filter.FilterName != PlasticLocalization.GetString(
                    PlasticLocalization.Name.CurrentUserFilterName))
                return false;

            return filter.Seids[0].Equals(mCurrentUser.User);
        }

        /// <summary>
        /// If the saved branch filter is a working-branch filter that lacks the working branch's
        /// GUID, it is replaced by a filter on that branch alone and saved.
        /// </summary>
        private void UpdateWorkingBranchInBranchFilter(BranchInfo workingBranchInfo, WorkspaceInfo wkInfo)
        {
            if (workingBranchInfo == null)
                return;

            if (mConfig == null)
                return;

            if (!QueryViewsOperations.IsWorkingBranchFilter(mConfig.ShelvesViewFilters.BranchFilter))
                return;

            if (mConfig.ShelvesViewFilters.BranchFilter.Contains(workingBranchInfo.GUID))
                return;

            // both conditions above meet: it has a working branch filter and
            // the working branch is not included in that filter

            mConfig.ShelvesViewFilters.BranchFilter = new BranchFilter(
                new List<Guid> { workingBranchInfo.GUID },
                new List<string> { workingBranchInfo.Name },
                PlasticLocalization.GetString(PlasticLocalization.Name.CurrentBranchFilterName));

            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// Passes the loaded branches to the shelves branch filter, when one is set, and to every
        /// filter in config.BranchFilters; nothing is saved here.
        /// </summary>
        private static void UpdateFilterBranchNames(WorkspaceUIConfiguration config, List<BranchInfo> branches)
        {
            if (config == null)
                return;

            config.ShelvesViewFilters.BranchFilter?.UpdateBranchNames(branches);

            foreach (BranchFilter branchFilter in config.BranchFilters)
            {
                branchFilter.UpdateBranchNames(branches);
            }
        }

        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText, bool showResetFilterButton);
        }
    }
}
