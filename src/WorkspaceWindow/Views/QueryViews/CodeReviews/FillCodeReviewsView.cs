/*
 * Loads code reviews for a workspace on a background thread and shows them in a table, filtered by
 * the code-review filters stored in the workspace UI configuration. FillView reads the query text
 * and may ask the user to reset filters. It then runs the query off the UI thread, caching the
 * reviews, repository spec, users and reviewers, and its after-operation delegate refreshes the
 * table, filters panel, query panel and help. UpdateView re-applies FilterObjects to the cached
 * reviews, so a filter change can re-render without querying again. mConfig is loaded lazily on
 * the first fill; until then every filter check treats filters as absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;

using AppUiFramework.Help;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;

using CodeReviewStatus = PlasticGui.WorkspaceWindow.Configuration.CodeReviewStatus;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.CodeReviews
{
    /// <summary>
    /// Also acts as the table definition's source of the repository spec taken from the last query
    /// result.
    /// </summary>
    internal class FillCodeReviewsView : QueryViewTableDefinition.IGetRepositorySpec
    {
        /// <summary>
        /// True from the moment FillView starts a query until its after-operation delegate
        /// finishes, including when the query failed.
        /// </summary>
        internal bool IsUpdating {get{return mbIsUpdating;}}

        /// <summary>
        /// Callback that lets the owner switch between the reviews table and an empty-state panel.
        /// </summary>
        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText, bool showResetFilterButton);
        }

        internal FillCodeReviewsView(
            IGetQueryText getQueryText,
            IGetFilterText getFilterText,
            IShowContentView showContentView)
        {
            mGetQueryText = getQueryText;
            mGetFilterText = getFilterText;
            mShowContentView = showContentView;
        }

        /// <summary>
        /// codeReviewsToSelect is handed to UpdateView so the given rows are selected again once
        /// the table is refilled.
        /// </summary>
        internal void FillView(
            IPlasticTable<object> table,
            WorkspaceInfo wkInfo,
            List<object> codeReviewsToSelect,
            IProgressControls progressControls,
            GuiHelp guiHelp,
            GuiHelpEvents guiHelpEvents,
            HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel)
        {
            string query = mGetQueryText.Get();

            // mConfig is null before the first completed fill, so the reset prompt can only appear
            // from the second fill on.
            if (mConfig != null &&
                ShouldResetFilters(query, STR_FIND_REVIEWS_QUERY, mConfig.CodeReviewsViewFilters))
            {
                // If the user declines, nothing is loaded and the flag and progress display are
                // left untouched.
                if (!FilterWarningDialog.UserWantsToResetFilters())
                    return;

                ResetFilters(wkInfo);
            }

            // A fill already in progress makes any new request a no-op rather than starting a
            // second query.
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewsViewLoadingMessage));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            // These locals are written by the background delegate and read by the after-operation
            // delegate, which runs once the first one has finished.
            QueryResult queryResult = null;

            List<ResolvedUser> availableUsers = new List<ResolvedUser>();
            List<ResolvedUser> availableReviewers = new List<ResolvedUser>();
            ResolvedUser currentUser = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The configuration is loaded once, on the worker thread, and shared with the
                    // filters panel from then on.
                    if (mConfig == null)
                    {
                        mConfig = WorkspaceUIConfiguration.Get(wkInfo);

                        filtersPanel.SetWorkspaceUIConfiguration(mConfig);
                    }

                    queryResult = PlasticGui.Plastic.API.FindQuery(wkInfo, query);

                    // With more than one repository the results are wrapped as extended objects,
                    // which FilterObjects unwraps before reading the ReviewInfo.
                    mReviews = queryResult.RepInfos.Length > 1 ?
                        (List<object>)ViewQueryResult.BuildExtendedRepObjectInfos(queryResult) :
                        (List<object>)ViewQueryResult.BuildRepObjectInfos(queryResult);

                    // Null when the query spans several repositories or none, and the interface
                    // Get then returns null too.
                    mRepSpec = queryResult.RepInfos.Length == 1 ?
                        queryResult.RepInfos[0].GetRepSpec() : null;

                    availableUsers.AddRange(
                        QueryViewsOperations.ResolveUsers(queryResult));

                    availableReviewers.AddRange(
                        ResolveReviewers(queryResult));

                    // Both calls rely on the user and reviewer lists built just above, so they
                    // must stay after ResolveUsers and ResolveReviewers.
                    QueryViewsOperations.UpdateFilterUserNames(
                        mConfig, mConfig.CodeReviewsViewFilters.UserFilter, availableUsers);
                    QueryViewsOperations.UpdateFilterUserNames(
                        mConfig, mConfig.CodeReviewsViewFilters.ReviewerFilter, availableReviewers);

                    // Without a single repository spec, the current user is resolved against the
                    // server of the workspace's root repository.
                    currentUser = PlasticGui.Plastic.API.GetCurrentUser(mRepSpec?.Server ??
                        PlasticGui.Plastic.API.GetRootRepositoryInfo(wkInfo.ClientPath).Server);
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        // On failure the error is shown and the view keeps its previous contents;
                        // the finally block still hides progress and clears the flag.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        // The help event is recorded only when Result has more than one entry.
                        if (queryResult.Result.Length > 1)
                        {
                            guiHelpEvents.AddGuiEvent(
                                "codereview-no-empty",
                                DateTime.Now);
                        }

                        // Runs before SetData and LoadConfiguration, so the table is filtered by
                        // the configuration as it stood when the query finished.
                        UpdateView(table, filtersPanel, codeReviewsToSelect);

                        filtersPanel.SetData(
                            UserFilterModel.ToModel(availableUsers),
                            UserFilterModel.ToModel(currentUser),
                            new List<BranchFilterModel>(),
                            null,
                            UserFilterModel.ToModel(availableReviewers));

                        filtersPanel.LoadConfiguration();

                        // Rebuilds the query text the same way ShouldResetFilters does, so on the
                        // next fill the query matches and no reset prompt is shown.
                        if (mConfig.CodeReviewsViewFilters.DateFilter != null)
                        {
                            queryPanel.LoadQuery(
                                QueryConstants.BuildQueryFromLastActivityFilter(
                                    STR_FIND_REVIEWS_QUERY,
                                    mConfig.CodeReviewsViewFilters.DateFilter));
                        }

                        ShowHelp.ForQueryView(
                            wkInfo, guiHelp,
                            ViewType.CodeReviewsView,
                            mReviews.Count(),
                            mGetFilterText.Get(),
                            query,
                            helpPanel,
                            false);
                    }
                    finally
                    {
                        // In finally so a throw from any UI update above cannot leave the view
                        // stuck in the updating state.
                        progressControls.HideProgress();
                        mbIsUpdating = false;
                    }
                });
        }

        RepositorySpec QueryViewTableDefinition.IGetRepositorySpec.Get()
        {
            return mRepSpec;
        }

        /// <summary>
        /// Works only on the cached mReviews, so it can run after a filter change without a new
        /// query. Before a configuration exists every cached review is shown.
        /// </summary>
        internal void UpdateView(
            IPlasticTable<object> table,
            FiltersPanel filtersPanel,
            List<object> reviewsToSelect = null)
        {
            UpdateReviewersStatusFilterVisibility(filtersPanel);

            List<object> objectsToRender = FilterObjects(mReviews,
                mConfig?.CodeReviewsViewFilters);

            table.FillEntriesAndSelectRows(
                objectsToRender,
                reviewsToSelect,
                mGetFilterText.Get());
        }

        /// <summary>
        /// Picks the empty-state text by whether the lack of rows could come from filtering.
        /// </summary>
        internal void ShowContentOrEmptyState(IEnumerable<object> items)
        {
            if (items.Count() > 0)
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            bool isNewQuery = mGetQueryText.Get() == STR_FIND_REVIEWS_QUERY;
            // Any query other than the default counts as a filter. For example, an edited query
            // with no stored filters still yields true and shows the reset button.
            bool hasFiltersApplied = HasFiltersApplied() || !isNewQuery;

            mShowContentView.ShowEmptyStatePanel(
                hasFiltersApplied ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetsViewEmptyStateDescriptionWithFilter) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetsViewEmptyStateDescription),
                hasFiltersApplied);
        }

        /// <summary>
        /// The filter text is cleared even when no configuration is loaded; the stored filters are
        /// then set back to their defaults and saved.
        /// </summary>
        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            mGetFilterText.Clear();

            if (mConfig == null)
                return;

            mConfig.CodeReviewsViewFilters.DateFilter = null;
            mConfig.CodeReviewsViewFilters.UserFilter = null;
            mConfig.CodeReviewsViewFilters.ReviewerFilter = null;

            mConfig.CodeReviewsViewFilters.StatusFilter = CodeReviewStatus.Default;
            mConfig.CodeReviewsViewFilters.ReviewersStatusFilter = CodeReviewStatus.Default;

            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// True when any filter differs from what ResetFilters would set, or when free filter text
        /// is present.
        /// </summary>
        bool HasFiltersApplied()
        {
            if (!string.IsNullOrEmpty(mGetFilterText.Get()))
                return true;

            if (mConfig == null)
                return false;

            if (mConfig.CodeReviewsViewFilters.DateFilter != null)
                return true;

            if (mConfig.CodeReviewsViewFilters.UserFilter != null)
                return true;

            if (mConfig.CodeReviewsViewFilters.ReviewerFilter != null)
                return true;

            if (mConfig.CodeReviewsViewFilters.StatusFilter != CodeReviewStatus.Default)
                return true;

            if (mConfig.CodeReviewsViewFilters.ReviewersStatusFilter != CodeReviewStatus.Default)
                return true;

            return false;
        }

        /// <summary>
        /// The reviewers-status button is shown only when the reviewer filter holds at least one
        /// SEID, because FilterObjects applies that status only in that case.
        /// </summary>
        void UpdateReviewersStatusFilterVisibility(FiltersPanel filtersPanel)
        {
            if (filtersPanel.ReviewersStatusFilterButtonPanel == null)
                return;

            if (mConfig?.CodeReviewsViewFilters?.ReviewerFilter?.Seids.Count > 0)
            {
                filtersPanel.ReviewersStatusFilterButtonPanel.IsVisible = true;
                return;
            }

            filtersPanel.ReviewersStatusFilterButtonPanel.IsVisible = false;
        }

        /// <summary>
        /// A null filter set returns the same list instance; otherwise a new list holds the objects
        /// that pass every check, in their original order.
        /// </summary>
        static List<object> FilterObjects(
            List<object> objects, CodeReviewFilters codeReviewFilters)
        {
            if (codeReviewFilters == null)
                return objects;

            List<object> result = new List<object>();

            // A null SEID list means no restriction on that field, unlike an empty list, which
            // ContainsReviewers treats as "no reviewers".
            List<SEID> userFilter = codeReviewFilters.UserFilter?.Seids;
            List<SEID> reviewerFilter = codeReviewFilters.ReviewerFilter?.Seids;
            CodeReviewStatus reviewStatusSelection = codeReviewFilters.StatusFilter;
            CodeReviewStatus reviewersStatusSelection = codeReviewFilters.ReviewersStatusFilter;

            foreach (object repObject in objects)
            {
                ReviewInfo reviewInfo;

                if (repObject is ViewQueryResult.ExtendedRepObjectInfo)
                    reviewInfo = (ReviewInfo)((ViewQueryResult.ExtendedRepObjectInfo)repObject).RepObjectInfo;
                else
                    reviewInfo = (ReviewInfo)repObject;

                if (userFilter != null &&
                    !userFilter.Contains(reviewInfo.Owner))
                    continue;

                // Statuses outside the three mapped ones become None, and Enum.HasFlag with a zero
                // value is always true, so such reviews always pass this check.
                if (!reviewStatusSelection.HasFlag(GetCodeReviewStatus(
                        (Codice.CM.Common.CodeReviewStatus)reviewInfo.StatusId)))
                    continue;

                if (!ContainsReviewers(reviewInfo, reviewerFilter))
                    continue;

                // The per-reviewer status check applies only when specific reviewers are selected
                // and the status selection is neither None nor the default.
                if (reviewerFilter != null && reviewerFilter.Count > 0)
                {
                    if (IsValidReviewersStatusFilter(reviewersStatusSelection) &&
                        !ReviewersContainsStatus(reviewInfo, reviewerFilter, reviewersStatusSelection))
                        continue;
                }

                result.Add(repObject);
            }

            return result;
        }

        /// <summary>
        /// Names are resolved per repository: Result[i] is paired with RepInfos[i], and each
        /// repository's SEIDs are deduplicated and sent to its own server. The same person can
        /// therefore appear once per repository.
        /// </summary>
        static IEnumerable<ResolvedUser> ResolveReviewers(QueryResult queryResult)
        {
            List<ResolvedUser> result = new List<ResolvedUser>();

            for (int i = 0; i < queryResult.Result.Length; i++)
            {
                HashSet<SEID> seids = new HashSet<SEID>();

                foreach (ReviewInfo reviewInfo in queryResult.Result[i])
                {
                    // A review with no reviewer list contributes its assignee instead, if one is
                    // set.
                    if (reviewInfo.Reviewers == null)
                    {
                        if (reviewInfo.Assignee != null &&
                            !string.IsNullOrEmpty(reviewInfo.Assignee.Data))
                        {
                            seids.Add(reviewInfo.Assignee);
                        }

                        continue;
                    }

                    foreach (CodeReviewerInfo codeReviewerInfo in reviewInfo.Reviewers)
                    {
                        if (codeReviewerInfo.Reviewer != null &&
                            !string.IsNullOrEmpty(codeReviewerInfo.Reviewer.Data))
                        {
                            seids.Add(codeReviewerInfo.Reviewer);
                        }
                    }
                }

                result.AddRange(PlasticGui.Plastic.API.GetUserNames(
                    queryResult.RepInfos[i].Server,
                    seids.ToList()));
            }

            return result;
        }

        /// <summary>
        /// Returns true only when non-default filters are stored and the current query differs from
        /// the default query rebuilt with the stored date filter. That case means the user edited
        /// the query while filters were active.
        /// </summary>
        static bool ShouldResetFilters(
            string currentQuery, string defaultQuery, CodeReviewFilters currentFilters)
        {
            // The filters are in their default state (not filter by last modification)
            if (currentFilters.DateFilter == null &&
                currentFilters.UserFilter == null &&
                currentFilters.StatusFilter.HasAllFlags(CodeReviewStatus.Default) &&
                currentFilters.ReviewersStatusFilter.HasAllFlags(CodeReviewStatus.Default))
                return false;

            if (currentQuery == QueryConstants.BuildQueryFromLastActivityFilter(
                    defaultQuery, currentFilters.DateFilter)
            )
                return false;

            return true;
        }

        /// <summary>
        /// A null list matches everything. An empty list matches only reviews with no reviewers, or
        /// no assignee when the reviewer list is null. Otherwise a review matches when any reviewer
        /// is selected; for example, reviewers {A, B} with selection {B} matches.
        /// </summary>
        static bool ContainsReviewers(ReviewInfo reviewInfo, List<SEID> reviewers)
        {
            if (reviewers == null)
                return true;

            if (reviewInfo.Reviewers == null)
            {
                if (reviewers.Count == 0)
                    return reviewInfo.Assignee == null;

                return reviewers.Contains(reviewInfo.Assignee);
            }

            if (reviewers.Count == 0)
                return reviewInfo.Reviewers.Count == 0;

            foreach (CodeReviewerInfo codeReviewerInfo in reviewInfo.Reviewers)
            {
                foreach (SEID reviewer in reviewers)
                {
                    if (codeReviewerInfo.Reviewer.Equals(reviewer))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the core review status onto the configuration's flag enum; any other value becomes
        /// None.
        /// </summary>
        static CodeReviewStatus GetCodeReviewStatus(Codice.CM.Common.CodeReviewStatus status)
        {
            switch (status)
            {
                case Codice.CM.Common.CodeReviewStatus.UnderReview:
                    return CodeReviewStatus.UnderReview;
                case Codice.CM.Common.CodeReviewStatus.ToBeReviewed:
                    return CodeReviewStatus.ToBeReviewed;
                case Codice.CM.Common.CodeReviewStatus.Reviewed:
                    return CodeReviewStatus.Reviewed;
            }

            return CodeReviewStatus.None;
        }

        /// <summary>
        /// None or a selection containing all default flags places no restriction, so callers skip
        /// the per-reviewer status check.
        /// </summary>
        static bool IsValidReviewersStatusFilter(CodeReviewStatus reviewersStatusSelection)
        {
            if (reviewersStatusSelection == CodeReviewStatus.None)
                return false;

            if (reviewersStatusSelection.HasAllFlags(CodeReviewStatus.Default))
                return false;

            return true;
        }

        /// <summary>
        /// True when at least one selected reviewer has a status in the selection; a review with a
        /// null reviewer list never matches.
        /// </summary>
        static bool ReviewersContainsStatus(
            ReviewInfo reviewInfo, List<SEID> reviewersSelection,
            CodeReviewStatus reviewersStatusSelection)
        {
            if (reviewInfo.Reviewers == null)
                return false;

            foreach (CodeReviewerInfo codeReviewerInfo in reviewInfo.Reviewers)
            {
                if (reviewersSelection != null &&
                    !reviewersSelection.Contains(codeReviewerInfo.Reviewer))
                    continue;

                if (!reviewersStatusSelection.HasFlag(GetCodeReviewStatus(
                       codeReviewerInfo.Status)))
                    continue;

                return true;
            }

            return false;
        }

        bool mbIsUpdating;
        /// <summary>
        /// Starts empty so UpdateView before the first fill renders an empty table instead of
        /// failing.
        /// </summary>
        List<object> mReviews = new List<object>();
        WorkspaceUIConfiguration mConfig;
        RepositorySpec mRepSpec;

        readonly IGetQueryText mGetQueryText;
        readonly IGetFilterText mGetFilterText;
        readonly IShowContentView mShowContentView;

        /// <summary>
        /// Default query; when the query text equals it, the view counts as unfiltered, and date
        /// filters are applied by extending it.
        /// </summary>
        const string STR_FIND_REVIEWS_QUERY = "find reviews";
    }
}
