/*
 * Loads the changesets view. FillView runs the text query through a background waiter and keeps
 * the rows, branches, repository spec and workspace UI configuration in fields; its
 * after-operation delegate then fills the table, the filters panel and the query panel. UpdateView
 * applies the saved display filters to those kept rows again without a new query, so a filter
 * change needs no reload. The working changeset is shared with the table through IGetWorkingObject
 * under a lock, and the single-repository spec through IGetRepositorySpec. ShowContentOrEmptyState
 * and ResetFilters read and write the same saved filters that FillView loads and saves.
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
using PlasticGui.Help;
using AppUiFramework.Help;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets
{
    /// <summary>
    /// Serves as the working-object and repository-spec source for the query table definition; both
    /// getters return whatever the last fill or UpdateWorkingObject left.
    /// </summary>
    internal class FillChangesetsView : QueryViewTableDefinition.IGetRepositorySpec,
        QueryViewTableDefinition.IGetWorkingObject
    {
        /// <summary>
        /// Rows from the last query, kept before display filtering so UpdateView can filter them
        /// again; each fill replaces them on the worker thread.
        /// </summary>
        private List<object> mChangesets = new List<object>();
        /// <summary>
        /// Branches loaded from the last query result, used to drop hidden-branch rows and also as
        /// the branch list for display filtering and the filters panel.
        /// </summary>
        private List<BranchInfo> mBranches = new List<BranchInfo>();

        /// <summary>
        /// Holds the saved display filters; stays null until a fill runs with a filters panel, and
        /// every filter step here checks for that null.
        /// </summary>
        private WorkspaceUIConfiguration mConfig;
        /// <summary>
        /// Written by fills and by UpdateWorkingObject and read by the table, always under
        /// mWorkingChangesetInfoLock.
        /// </summary>
        private ChangesetInfo mWorkingChangesetInfo;
        /// <summary>
        /// Spec of the single repository the last query covered, or null when it spanned several
        /// and each row carries its own spec.
        /// </summary>
        private RepositorySpec mRepSpec;

        /// <summary>
        /// Set while a fill is in flight and cleared only in the after-operation finally, so a
        /// second FillView returns false instead of starting an overlapping query.
        /// </summary>
        private bool mbIsUpdating;

        internal bool IsUpdating => mbIsUpdating;

        private readonly object mWorkingChangesetInfoLock = new object();
        private readonly IGetQueryText mGetQueryText;
        private readonly IGetFilterText mGetFilterText;
        private readonly IShowContentView mShowContentView;
        private readonly WorkspaceInfo mWkInfo;
        private readonly GuiHelp mGuiHelp;
        private readonly GuiHelpEvents mGuiHelpEvents;

        /// <summary>
        /// Only stores collaborators; no query runs until FillView.
        /// </summary>
        internal FillChangesetsView(
            WorkspaceInfo wkInfo,
            GuiHelp guiHelp,
            GuiHelpEvents guiHelpEvents,
            IGetQueryText getQueryText,
            IGetFilterText getFilterText,
            IShowHiddenChangesetsButton showHiddenChangesetsButton,
            IShowContentView showContentView)
        {
            mWkInfo = wkInfo;
            mGuiHelp = guiHelp;
            mGuiHelpEvents = guiHelpEvents;
            mGetQueryText = getQueryText;
            mGetFilterText = getFilterText;
            mShowContentView = showContentView;
        }

        /// <summary>
        /// Passes every argument unchanged to FillView and ignores whether the fill started.
        /// </summary>
        internal void InitializeFiltersAndFillView(
            IPlasticTable<object> table, IProgressControls progressControls, HelpPanel helpPanel,
            FiltersPanel filtersPanel, QueryPanel queryPanel, List<object> changesetsToSelect,
            bool bShowHiddenChangesets = false, bool? bNewShowHiddenChangesets = null,
            DateFilter oldDateFilter = null, DateFilter newDateFilter = null)
        {
            FillView(table, progressControls, helpPanel, filtersPanel, queryPanel, changesetsToSelect,
                bShowHiddenChangesets, bNewShowHiddenChangesets, oldDateFilter, newDateFilter);
        }

        /// <summary>
        /// Returns false when the user declines a filter reset or a fill is already running, and
        /// true once the background fill has started; the rows are loaded only later, when the
        /// after-operation delegate runs.
        /// </summary>
        internal bool FillView(
            IPlasticTable<object> table,
            IProgressControls progressControls,
            HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            List<object> changesetsToSelect,
            bool bShowHiddenChangesets = false,
            bool? bNewShowHiddenChangesets = null,
            DateFilter oldDateFilter = null,
            DateFilter newDateFilter = null)
        {
            WorkspaceInfo wkInfo = mWkInfo;
            GuiHelp guiHelp = mGuiHelp;
            GuiHelpEvents guiHelpEvents = mGuiHelpEvents;

            string query = mGetQueryText.Get();
            // When ShouldResetDisplayFilters says so for this query and the saved filters, the
            // user is asked first; declining aborts the fill, accepting clears the date, branch
            // and user filters and saves them.
            if (mConfig != null
                && QueryViewsOperations.ShouldResetDisplayFilters(query, "find changeset", mConfig.ChangesetsViewFilters))
            {
                if (!FilterWarningDialog.UserWantsToResetFilters())
                    return false;

                mConfig.ChangesetsViewFilters.DateFilter = null;
                mConfig.ChangesetsViewFilters.BranchFilter = null;
                mConfig.ChangesetsViewFilters.UserFilter = null;
                mConfig.Save(wkInfo);
            }

            // This check comes after the reset prompt, so a reset accepted during a running fill
            // is still saved even though this call then returns false.
            if (mbIsUpdating)
                return false;

            // A new date filter is kept and its query is run in place of the one built from the
            // old date.
            if (newDateFilter != null)
            {
                if (mConfig != null)
                    mConfig.ChangesetsViewFilters.DateFilter = newDateFilter;

                // The query is read back from the panel rather than taken from the built string,
                // so the query that runs is exactly the panel text.
                queryPanel.LoadQuery(QueryConstants.BuildQueryFromDateFilter("find changeset", newDateFilter));
                query = mGetQueryText.Get();
            }

            // Set before progress is shown and the waiter starts; from here on only the
            // after-operation finally clears it.
            mbIsUpdating = true;

            // A toggle of the hidden changesets fills for the new state.
            bool bShowHidden = bNewShowHiddenChangesets ?? bShowHiddenChangesets;

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.ProgressFillChangesets));

            // The first delegate does all the querying; the second runs after it and sees any
            // exception the first threw through waiter.Exception.
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            QueryResult queryResult = null;

            // Filled on the worker and read by the after-operation delegate; they stay empty and
            // null when no configuration is loaded.
            List<ResolvedUser> availableUsers = new();
            ResolvedUser currentUser = null;

            WorkingObjectInfo workingObjectInfo = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The configuration is loaded on the first fill that has a filters panel;
                    // without one, mConfig stays null and the user and branch filter steps below
                    // do nothing.
                    if (mConfig == null && filtersPanel != null)
                    {
                        mConfig = WorkspaceUIConfiguration.Get(wkInfo);
                        filtersPanel.SetWorkspaceUIConfiguration(mConfig);

                        // The date default applies only to the stock changesets query and only
                        // when no date filter has been saved. A saved filter, including one
                        // cleared by a reset, is kept, and its query is the one run.
                        if (query == QueryConstants.GetChangesetsQuery())
                        {
                            DisplayFilters filters = mConfig.ChangesetsViewFilters;

                            // Example: with no saved date filter, OneMonthAgo is stored and the
                            // query becomes the date-built changeset query for one month.
                            filters.DateFilter ??= DateFilter.OneMonthAgo;
                            query = QueryConstants.BuildQueryFromDateFilter("find changeset", filters.DateFilter);
                        }
                    }

                    queryResult = Plastic.API.FindQuery(wkInfo, query);

                    // One repository gives plain rows and a shared spec in mRepSpec; several give
                    // extended rows that each carry their own spec, and mRepSpec is null.
                    mChangesets = queryResult.RepInfos.Length == 1
                        ? ViewQueryResult.BuildRepObjectInfos(queryResult)
                        : ViewQueryResult.BuildExtendedRepObjectInfos(queryResult);

                    mRepSpec = queryResult.RepInfos.Length == 1
                        ? queryResult.RepInfos[0].GetRepSpec()
                        : null;

                    if (mConfig != null)
                    {
                        // Users are resolved from this result so the saved user filter's names can
                        // be refreshed and the filters panel can list them.
                        availableUsers.AddRange(QueryViewsOperations.ResolveUsers(queryResult));

                        QueryViewsOperations.UpdateFilterUserNames(
                            mConfig,
                            mConfig.ChangesetsViewFilters.UserFilter,
                            availableUsers);

                        // With several repositories mRepSpec is null, so the current user is
                        // looked up on the workspace root repository's server instead.
                        currentUser = Plastic.API.GetCurrentUser(
                            mRepSpec?.Server ?? Plastic.API.GetRootRepositoryInfo(wkInfo.ClientPath).Server);
                    }

                    mBranches = QueryViewsOperations.LoadBranchesFromQueryResult(queryResult);

                    // The loaded branches leave the hidden ones out: their changesets are
                    // listed only while the hidden changesets are shown.
                    if (!bShowHidden)
                        mChangesets.RemoveAll(row => !mBranches.Any(b =>
                            b.Id == ((ChangesetInfo)QueryViewTableDefinition.GetRepObject(row)).BranchId &&
                            b.RepId == QueryViewTableDefinition.GetRepObject(row).RepId));

                    // A null working object ends the worker here, so the working changeset keeps
                    // its earlier value and neither branch names nor the working-branch filter are
                    // updated on this fill.
                    workingObjectInfo = QueryViewsOperations.CalculateWorkingObject(wkInfo);

                    if (workingObjectInfo == null)
                        return;

                    lock (mWorkingChangesetInfoLock)
                    {
                        mWorkingChangesetInfo = workingObjectInfo.ChangesetInfo;
                    }

                    // Only the in-memory names change here; this method saves nothing.
                    UpdateFilterBranchNames(mConfig, mBranches);

                    UpdateWorkingBranchInBranchFilter(workingObjectInfo.BranchInfo, wkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        // On failure the table, filters panel and query panel are left as they
                        // were, while the finally still hides progress and clears the busy flag.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        // Records the changesets-no-empty help event when the result holds more
                        // than one entry.
                        if (queryResult.Result.Length > 1)
                        {
                            guiHelpEvents.AddGuiEvent(
                                "changesets-no-empty",
                                DateTime.Now);
                        }

                        // Applies the saved display filters to the kept rows and selects
                        // changesetsToSelect.
                        UpdateView(
                            table,
                            changesetsToSelect);

                        if (filtersPanel != null)
                        {
                            // Gives the panel the users and current user found by the worker, plus
                            // the loaded branches and the working branch, which is null when no
                            // working object was found; the date slot is passed as null.
                            filtersPanel.SetData(
                                Codice.Client.BaseCommands.LayoutFilters.UserFilterModel
                                    .ToModel(availableUsers),
                                Codice.Client.BaseCommands.LayoutFilters.UserFilterModel
                                    .ToModel(currentUser),
                                Codice.Client.BaseCommands.LayoutFilters.BranchFilterModel
                                    .ToModel(mBranches, workingObjectInfo?.BranchInfo),
                                Codice.Client.BaseCommands.LayoutFilters.BranchFilterModel
                                    .ToModel(workingObjectInfo?.BranchInfo),
                                /*posDateFilter*/null);

                            filtersPanel.LoadConfiguration();
                        }

                        // Rewrites the query panel from the saved date filter, so a default set on
                        // the worker, such as OneMonthAgo, shows in the query text.
                        if (mConfig?.ChangesetsViewFilters.DateFilter != null)
                        {
                            queryPanel.LoadQuery(QueryConstants.BuildQueryFromDateFilter(
                                /*findQuery*/"find changeset",
                                mConfig.ChangesetsViewFilters.DateFilter));
                        }

                        // Help gets the row count after hidden-branch removal but before display
                        // filtering, together with the query that was run.
                        ShowHelp.ForQueryView(wkInfo,
                            guiHelp,
                            ViewType.ChangesetView,
                            mChangesets.Count,
                            mGetFilterText.Get(),
                            query,
                            helpPanel,
                            /*showAlways*/false);
                    }
                    finally
                    {
                        progressControls.HideProgress();

                        mbIsUpdating = false;
                    }
                });

            return true;
        }

        /// <summary>
        /// Replaces the working changeset between fills, under the same lock the worker uses.
        /// </summary>
        internal void UpdateWorkingObject(ChangesetInfo changesetInfo)
        {
            lock (mWorkingChangesetInfoLock)
            {
                mWorkingChangesetInfo = changesetInfo;
            }
        }

        /// <summary>
        /// Null until a fill finds a working object or UpdateWorkingObject sets one.
        /// </summary>
        object QueryViewTableDefinition.IGetWorkingObject.Get()
        {
            lock (mWorkingChangesetInfoLock)
            {
                return mWorkingChangesetInfo;
            }
        }

        /// <summary>
        /// Read without a lock; null before the first fill and after a query that spans several
        /// repositories.
        /// </summary>
        RepositorySpec QueryViewTableDefinition.IGetRepositorySpec.Get()
        {
            return mRepSpec;
        }

        internal void UpdateView(
            IPlasticTable<object> table,
            List<object> changesetsToSelect = null)
        {
            // Works on the kept rows, so a filter change needs no new query; a null configuration
            // passes null filters.
            List<object> changesetDataList = QueryViewsOperations.FilterObjects(
                mChangesets, mBranches, mConfig?.ChangesetsViewFilters);

            // The filter text is passed along with the rows for the table to apply.
            table.FillEntriesAndSelectRows(
                changesetDataList,
                changesetsToSelect,
                mGetFilterText.Get());
        }

        /// <summary>
        /// Does nothing without a content view. Otherwise it shows the content panel when items has
        /// any element, or else the no-changes empty state.
        /// </summary>
        internal void ShowContentOrEmptyState(IEnumerable<object> items)
        {
            if (mShowContentView == null)
                return;

            if (items.Count() > 0)
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            bool isDefaultQuery = mGetQueryText.Get() == QueryConstants.GetChangesetsQuery();

            // Example: the stock query with empty filter text and no saved filters hides the reset
            // button; the same state with an edited query shows it.
            bool showResetFilterButton = HasFiltersApplied() || !isDefaultQuery;

            mShowContentView.ShowEmptyStatePanel(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoChangesFound),
                showResetFilterButton);
        }

        /// <summary>
        /// Clears the filter text even when no configuration is loaded; with one, the date filter
        /// goes back to OneMonthAgo, the branch and user filters are dropped and the result is
        /// saved. Nothing here reloads the table.
        /// </summary>
        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            mGetFilterText.Clear();

            if (mConfig == null)
                return;

            mConfig.ChangesetsViewFilters.DateFilter = DateFilter.OneMonthAgo;
            mConfig.ChangesetsViewFilters.BranchFilter = null;
            mConfig.ChangesetsViewFilters.UserFilter = null;
            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// Non-empty filter text counts as a filter, as do a date filter whose SinceTimeType is not
        /// NoFilter and any branch or user filter; with no configuration only the text counts.
        /// </summary>
        private bool HasFiltersApplied()
        {
            if (!string.IsNullOrEmpty(mGetFilterText.Get()))
                return true;

            if (mConfig == null)
                return false;

            if (mConfig.ChangesetsViewFilters.DateFilter != null
                && mConfig.ChangesetsViewFilters.DateFilter.SinceTimeType != SinceTimeType.NoFilter)
                return true;

            if (mConfig.ChangesetsViewFilters.BranchFilter != null)
                return true;

            if (mConfig.ChangesetsViewFilters.UserFilter != null)
                return true;

            return false;
        }

        /// <summary>
        /// If the saved branch filter is a working-branch filter that lacks the working branch's
        /// GUID, it is replaced by a filter on that branch alone and saved. Example: a filter saved
        /// on branch A while the workspace is now on B becomes a filter on B only.
        /// </summary>
        private void UpdateWorkingBranchInBranchFilter(BranchInfo workingBranchInfo, WorkspaceInfo wkInfo)
        {
            if (workingBranchInfo == null)
                return;

            if (mConfig == null)
                return;

            if (!QueryViewsOperations.IsWorkingBranchFilter(mConfig.ChangesetsViewFilters.BranchFilter))
                return;

            if (mConfig.ChangesetsViewFilters.BranchFilter.Contains(workingBranchInfo.GUID))
                return;

            // both conditions above meet: it has a working branch filter and
            // the working branch is not included in that filter

            mConfig.ChangesetsViewFilters.BranchFilter = new BranchFilter(
                new List<Guid> { workingBranchInfo.GUID },
                new List<string> { workingBranchInfo.Name },
                PlasticLocalization.GetString(PlasticLocalization.Name.CurrentBranchFilterName));

            mConfig.Save(wkInfo);
        }
        /// <summary>
        /// Passes the loaded branches to the view's branch filter, when one is set, and to every
        /// filter in config.BranchFilters.
        /// </summary>
        private static void UpdateFilterBranchNames(
            WorkspaceUIConfiguration config,
            List<BranchInfo> branches)
        {
            if (config == null)
                return;

            config.ChangesetsViewFilters.BranchFilter?.UpdateBranchNames(branches);

            foreach (BranchFilter branchFilter in config.BranchFilters)
            {
                branchFilter.UpdateBranchNames(branches);
            }
        }

        internal interface IShowHiddenChangesetsButton
        {
            bool IsChecked { get; set; }
        }

        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText, bool showResetFilterButton);
        }
    }
}
