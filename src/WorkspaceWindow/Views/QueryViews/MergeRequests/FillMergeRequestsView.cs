/*
 * Loads the merge requests that match the current find query and shows them, filtered, in a list.
 * FillView runs the query and resolves the users, the current user and the working branch. It then
 * stores the rows, spec, user and preset in fields and calls UpdateView, which narrows those
 * stored rows before filling the list. ApplyPresetToCachedData and ReloadFiltersFromDisk change
 * the preset or the display filters and redraw from the same stored rows without querying again.
 * Until a load finishes, the configuration is null and the rows are empty, and every method treats
 * a null configuration as having no display filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework.Help;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests
{
    /// <summary>
    /// Fills the merge requests list from the current query on a background thread, then applies
    /// the display filters and the sidebar preset on the UI side. A preset works over the rows
    /// already loaded and is never saved; the saved display filters stay on disk.
    /// </summary>
    internal class FillMergeRequestsView : QueryViewTableDefinition.IGetRepositorySpec
    {
        /// <summary>
        /// Used by ShowContentOrEmptyState to switch between the list and the empty-state panel;
        /// the flag tells the empty state whether filters or a non-default query may explain the
        /// missing rows.
        /// </summary>
        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(bool areFiltersApplied);
        }

        /// <summary>
        /// Receives the rows left after the display filters and the preset, plus the rows to
        /// reselect; the text filter is passed on without being applied here.
        /// </summary>
        internal interface IMergeRequestsList
        {
            void Fill(IList<object> reviews, List<object> reviewsToSelect, Filter filter);
        }

        /// <summary>
        /// True from the start of a FillView run until its after-operation step ends, failed runs
        /// included; FillView returns early while it is set.
        /// </summary>
        internal bool IsUpdating { get { return mbIsUpdating; } }
        /// <summary>
        /// Set only after a load succeeds, and stays true through later failed loads.
        /// </summary>
        internal bool HasLoadedData { get { return mbHasLoadedData; } }

        internal FillMergeRequestsView(
            IGetQueryText getQueryText,
            IGetFilter getFilter,
            IShowContentView showContentView)
        {
            mGetQueryText = getQueryText;
            mGetFilter = getFilter;
            mShowContentView = showContentView;
        }

        internal void FillView(
            IMergeRequestsList list,
            WorkspaceInfo wkInfo,
            List<object> reviewsToSelect,
            IProgressControls progressControls,
            GuiHelp guiHelp,
            GuiHelpEvents guiHelpEvents,
            HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            MergeRequestsSidebarPreset preset)
        {
            // The query is read before the reset prompt, so the check compares the text about to
            // run with the default query.
            string query = mGetQueryText.Get();

            // The prompt is skipped before the first load (no configuration yet) and while a
            // preset is active. Declining cancels the whole refresh; accepting clears the text
            // filter and saves empty display filters before querying.
            if (mConfig != null && preset == MergeRequestsSidebarPreset.None &&
                QueryViewsOperations.ShouldResetDisplayFilters(
                    query, DEFAULT_QUERY, mConfig.MergeRequestsViewFilters))
            {
                if (!FilterWarningDialog.UserWantsToResetFilters())
                    return;

                ResetFilters(wkInfo);
            }

            // This guard comes after the prompt, so a call made during a running load can still
            // show the dialog and reset the filters before returning here.
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewsViewLoadingMessage));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            // The background delegate writes into these locals and they are copied to fields only
            // after success, so a failed query leaves the previously shown rows and repository
            // spec in place.
            List<ResolvedUser> availableUsers = new List<ResolvedUser>();
            ResolvedUser currentUser = null;
            List<object> reviews = null;
            RepositorySpec repSpec = null;
            BranchInfo workingBranch = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The configuration is read from disk only on the first load; later loads
                    // reuse the in-memory one, which may hold filters a preset cleared without
                    // saving.
                    WorkspaceUIConfiguration config = mConfig ?? WorkspaceUIConfiguration.Get(wkInfo);

                    QueryResult queryResult = PlasticGui.Plastic.API.FindQuery(wkInfo, query);

                    // With more than one repository the rows carry their own repository.
                    reviews = queryResult.RepInfos.Length > 1 ?
                        ViewQueryResult.BuildExtendedRepObjectInfos(queryResult) :
                        ViewQueryResult.BuildRepObjectInfos(queryResult);

                    // A spec is kept only for exactly one repository; with none or several it is
                    // null, and rows of several repositories carry their own spec in the extended
                    // row type.
                    repSpec = queryResult.RepInfos.Length == 1 ?
                        queryResult.RepInfos[0].GetRepSpec() : null;

                    // The users found in the results feed both the user-filter names in the
                    // configuration and, later, the choices in the filters panel.
                    availableUsers.AddRange(QueryViewsOperations.ResolveUsers(queryResult));
                    QueryViewsOperations.UpdateFilterUserNames(
                        config, config.MergeRequestsViewFilters.UserFilter, availableUsers);

                    // Without a single repository, the current user is looked up on the server of
                    // the workspace's repository.
                    currentUser = PlasticGui.Plastic.API.GetCurrentUser(repSpec != null ?
                        repSpec.Server :
                        PlasticGui.Plastic.API.GetRepositorySpec(wkInfo).Server);

                    WorkingObjectInfo workingObject = QueryViewsOperations.CalculateWorkingObject(wkInfo);
                    workingBranch = workingObject == null ? null : workingObject.BranchInfo;

                    // Assigned last, so it changes only when every step above succeeded.
                    mConfig = config;
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        // On failure the error is shown and the stored rows stay unchanged; the
                        // finally block still hides progress and clears the updating flag.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        mReviews = reviews;
                        mRepSpec = repSpec;
                        mCurrentUser = currentUser;
                        mPreset = preset;
                        mbHasLoadedData = true;
                        UpdateWorkingBranch(workingBranch);

                        // The help event is recorded only when the query returned at least one
                        // review, counted before any filter narrows the rows.
                        if (mReviews.Count > 0)
                            guiHelpEvents.AddGuiEvent("codereview-no-empty", DateTime.Now);

                        filtersPanel.SetWorkspaceUIConfiguration(mConfig);

                        // The list is filled from mConfig before SetData and LoadConfiguration
                        // refresh the filters panel.
                        UpdateView(list, filtersPanel, reviewsToSelect);

                        filtersPanel.SetData(
                            UserFilterModel.ToModel(availableUsers),
                            UserFilterModel.ToModel(currentUser),
                            new List<BranchFilterModel>(),
                            null,
                            null);
                        filtersPanel.LoadConfiguration();

                        ShowHelp.ForQueryView(
                            wkInfo,
                            guiHelp,
                            ViewType.MergeRequestsView,
                            mReviews.Count,
                            mGetFilter.Get().FilterString,
                            query,
                            helpPanel);
                    }
                    finally
                    {
                        progressControls.HideProgress();
                        mbIsUpdating = false;
                    }
                });
        }

        RepositorySpec QueryViewTableDefinition.IGetRepositorySpec.Get()
        {
            // Null until a load finishes, and null whenever the last query spanned zero or several
            // repositories; table code then takes the spec from the extended rows.
            return mRepSpec;
        }

        /// <summary>
        /// Shows the rows already loaded again, through the display filters, the preset and the
        /// text filter.
        /// </summary>
        internal void UpdateView(
            IMergeRequestsList list,
            FiltersPanel filtersPanel,
            List<object> reviewsToSelect)
        {
            // Display filters run first over every stored row; before the first load a null filter
            // set is passed.
            List<object> shown = QueryViewsOperations.FilterObjects(
                mReviews, null, mConfig == null ? null : mConfig.MergeRequestsViewFilters);

            // The preset applies only once the current user is known; otherwise every row that
            // passes the display filters is shown. Rows are matched on their review, unwrapped
            // from extended rows.
            if (mPreset != MergeRequestsSidebarPreset.None && mCurrentUser != null)
            {
                shown = shown.Where(r => MergeRequestsSidebarPresetOperations.IsMatch(
                    GetReviewInfo(r), mCurrentUser.User, mPreset)).ToList();
            }

            list.Fill(shown, reviewsToSelect, mGetFilter.Get());
        }

        /// <summary>
        /// A preset holds no display filters of its own; opened by me also takes a user filter of
        /// the current user alone.
        /// </summary>
        internal bool CurrentFiltersMatch(MergeRequestsSidebarPreset preset)
        {
            // Example: with no date or branch filter and a user filter holding only the current
            // user, OpenedByMe gives true and any other preset false; with no user filter either,
            // every preset gives true.
            if (mConfig == null)
                return true;

            DisplayFilters filters = mConfig.MergeRequestsViewFilters;

            if (filters.DateFilter != null || filters.BranchFilter != null)
                return false;

            if (filters.UserFilter == null)
                return true;

            return preset == MergeRequestsSidebarPreset.OpenedByMe && mCurrentUser != null &&
                filters.UserFilter.Seids.Count == 1 &&
                filters.UserFilter.Contains(mCurrentUser.User);
        }

        /// <summary>
        /// Filters the rows already loaded by the preset, with the display filters cleared in
        /// memory only.
        /// </summary>
        internal void ApplyPresetToCachedData(
            MergeRequestsSidebarPreset preset,
            IMergeRequestsList list,
            FiltersPanel filtersPanel)
        {
            // The preset is stored before the filters are cleared, so the UpdateView below applies
            // it.
            mPreset = preset;

            if (mConfig != null)
            {
                // Replaced without Save, so ReloadFiltersFromDisk brings the saved filters back;
                // LoadConfiguration makes the panel show them empty.
                mConfig.MergeRequestsViewFilters = new DisplayFilters();
                filtersPanel.LoadConfiguration();
            }

            UpdateView(list, filtersPanel, null);
        }

        /// <summary>
        /// Drops the preset and reads the saved display filters again. With an after-reload
        /// action the caller refetches; without one the rows already loaded are shown again.
        /// </summary>
        internal void ReloadFiltersFromDisk(
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            IMergeRequestsList list,
            FiltersPanel filtersPanel,
            Action afterReloadAction)
        {
            // The preset is dropped even if reading the configuration then fails.
            mPreset = MergeRequestsSidebarPreset.None;

            WorkspaceUIConfiguration config = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    config = WorkspaceUIConfiguration.Get(wkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // On failure the error goes to the progress controls, and the configuration,
                    // panel and list stay as they were.
                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    // mConfig is replaced, not changed, so the panel is pointed at the new object
                    // before it reloads.
                    mConfig = config;
                    filtersPanel.SetWorkspaceUIConfiguration(mConfig);
                    filtersPanel.LoadConfiguration();

                    if (afterReloadAction != null)
                    {
                        afterReloadAction();
                        return;
                    }

                    UpdateView(list, filtersPanel, null);
                });
        }

        internal void ShowContentOrEmptyState(IEnumerable<object> items)
        {
            // Any row at all shows the content panel.
            if (items.Any())
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            // Example: an empty result of the exact default query with no filters gives false; the
            // same empty result of any other query text, or with any filter, gives true.
            mShowContentView.ShowEmptyStatePanel(
                HasFiltersApplied() || mGetQueryText.Get() != DEFAULT_QUERY);
        }

        /// <summary>
        /// The text filter is cleared even before the first load; display filters are replaced and
        /// saved only once a configuration exists, and the preset is left untouched.
        /// </summary>
        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            mGetFilter.Clear();

            if (mConfig == null)
                return;

            mConfig.MergeRequestsViewFilters = new DisplayFilters();
            mConfig.Save(wkInfo);
        }

        internal BranchInfo GetWorkingBranch()
        {
            // Both accessors take the same lock, so a reader on any thread sees either the old or
            // the new branch reference.
            lock (mWorkingBranchLock)
                return mWorkingBranch;
        }

        internal void UpdateWorkingBranch(BranchInfo branchInfo)
        {
            lock (mWorkingBranchLock)
                mWorkingBranch = branchInfo;
        }

        bool HasFiltersApplied()
        {
            // Unlike CurrentFiltersMatch, this counts the text filter as well as any date, user or
            // branch filter.
            if (!mGetFilter.Get().IsEmpty)
                return true;

            if (mConfig == null)
                return false;

            DisplayFilters filters = mConfig.MergeRequestsViewFilters;

            return filters.DateFilter != null || filters.UserFilter != null ||
                filters.BranchFilter != null;
        }

        static ReviewInfo GetReviewInfo(object row)
        {
            ViewQueryResult.ExtendedRepObjectInfo extended = row as ViewQueryResult.ExtendedRepObjectInfo;
            // Rows of several repositories wrap the review; single-repository rows are the review
            // itself, and every row is cast to ReviewInfo.
            return (ReviewInfo)(extended == null ? row : extended.RepObjectInfo);
        }

        /// <summary>
        /// Starts empty, so UpdateView before the first load fills an empty list.
        /// </summary>
        List<object> mReviews = new List<object>();
        /// <summary>
        /// Null until the first successful load; after ApplyPresetToCachedData it can differ from
        /// the saved file.
        /// </summary>
        WorkspaceUIConfiguration mConfig;
        RepositorySpec mRepSpec;
        ResolvedUser mCurrentUser;
        BranchInfo mWorkingBranch;
        MergeRequestsSidebarPreset mPreset;
        bool mbIsUpdating;
        bool mbHasLoadedData;

        readonly object mWorkingBranchLock = new object();
        readonly IGetQueryText mGetQueryText;
        readonly IGetFilter mGetFilter;
        readonly IShowContentView mShowContentView;

        /// <summary>
        /// Compared with the current query text, exactly, for the reset prompt and the empty-state
        /// flag.
        /// </summary>
        const string DEFAULT_QUERY = "find reviews";
    }
}
