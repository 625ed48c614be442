/*
 * Runs the attributes query for a workspace on a background thread and fills a table with the
 * results, applying the view's user and date filters and the filter text. FillView first checks
 * whether the query calls for resetting the display filters and asks the user. It then ignores the
 * call if a previous load is still running. The worker loads the UI configuration on first use,
 * runs the query, and stores the resulting objects and repository spec. The after-operation
 * delegate then updates the table, filters panel, query panel and help. The stored results let
 * UpdateView refilter without querying again, and IGetRepositorySpec.Get returns the stored spec.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.Filters;

using AppUiFramework.Help;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes
{
    internal class FillAttributesView : IGetRepositorySpec
    {
        internal bool IsUpdating { get { return mbIsUpdating; } }

        internal FillAttributesView(
            IGetQueryText getQueryText,
            IGetFilterText getFilterText,
            IShowContentView showContentView)
        {
            mGetQueryText = getQueryText;
            mGetFilterText = getFilterText;
            mShowContentView = showContentView;
        }

        internal void FillView(
            IPlasticTable<object> table,
            WorkspaceInfo wkInfo,
            List<object> attributesToSelect,
            IProgressControls progressControls,
            GuiHelp guiHelp,
            GuiHelpEvents guiHelpEvents,
            HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel)
        {
            string query = mGetQueryText.Get();

            // mConfig is null until the first fill has loaded it, so the reset check is skipped on
            // that fill. Declining the reset dialog aborts the whole fill, not just the reset.
            if (mConfig != null &&
                QueryViewsOperations.ShouldResetDisplayFilters(
                    query,
                    DEFAULT_ATTRIBUTES_QUERY,
                    mConfig.AttributesViewFilters))
            {
                if (!FilterWarningDialog.UserWantsToResetFilters())
                    return;

                ResetFilters(wkInfo);
            }

            // The reset check comes before this guard, so filters can be reset while an earlier
            // fill is still running.
            if (mbIsUpdating)
                return;

            // Set here and cleared only in the finally of the after-operation delegate, so it
            // stays true for the whole background run.
            mbIsUpdating = true;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.GettingAttributesProgress));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            // These locals are written by the worker delegate and read by the after-operation
            // delegate.
            QueryResult queryResult = null;

            List<ResolvedUser> availableUsers = new List<ResolvedUser>();
            ResolvedUser currentUser = null;

            waiter.Execute(/*threadOperationDelegate*/ delegate
            {
                // Configuration is loaded lazily on the first fill and kept for later ones.
                if (mConfig == null)
                {
                    mConfig = WorkspaceUIConfiguration.Get(wkInfo);
                    filtersPanel.SetWorkspaceUIConfiguration(mConfig);
                }

                queryResult = Plastic.API.FindQuery(wkInfo, query);

                // Results spanning more than one repository use the extended infos; for example,
                // two RepInfos give Length 2 and take the first branch, while one or zero take the
                // plain builder.
                mAttributes = queryResult.RepInfos.Length > 1
                    ? ViewQueryResult.BuildExtendedRepObjectInfos(queryResult)
                    : ViewQueryResult.BuildRepObjectInfos(queryResult);

                // The spec is kept only when exactly one repository answered; otherwise it becomes
                // null, and IGetRepositorySpec.Get returns null.
                mRepSpec = queryResult.RepInfos.Length == 1
                    ? queryResult.RepInfos[0].GetRepSpec()
                    : null;

                // If WorkspaceUIConfiguration.Get gave null, the user list stays empty and
                // currentUser stays null.
                if (mConfig != null)
                {
                    availableUsers.AddRange(
                        QueryViewsOperations.ResolveUsers(queryResult));
                    // The user-name update is passed the attributes view's user filter.
                    QueryViewsOperations.UpdateFilterUserNames(
                        mConfig,
                        mConfig.AttributesViewFilters.UserFilter,
                        availableUsers);

                    // Uses the single repository's server when known, and otherwise the server of
                    // the workspace's root repository.
                    currentUser = Plastic.API.GetCurrentUser(
                        mRepSpec?.Server ??
                        Plastic.API.GetRootRepositoryInfo(wkInfo).Server);
                }
            },
            /*afterOperationDelegate*/ delegate
            {
                try
                {
                    // On failure the exception is displayed and the table is left unchanged; the
                    // finally block still hides progress and clears the updating flag.
                    if (waiter.Exception != null)
                    {
                        Codice.Client.Common.Threading.ExceptionsHandler
                            .DisplayException(waiter.Exception);
                        return;
                    }

                    // Gui Help.
                    if (queryResult.Result.Length > 1)
                    {
                        // The help event is recorded only when the result holds more than one
                        // entry.
                        guiHelpEvents.AddGuiEvent("attributes-no-empty", System.DateTime.Now);
                    }

                    // Refills the table from the freshly stored mAttributes, selecting the
                    // requested rows.
                    UpdateView(table, attributesToSelect);

                    filtersPanel.SetData(
                        UserFilterModel.ToModel(availableUsers),
                        UserFilterModel.ToModel(currentUser),
                        new List<BranchFilterModel>(),
                        null,
                        null);

                    filtersPanel.LoadConfiguration();

                    // When a date filter is stored, the query panel shows the default query
                    // rebuilt with that filter.
                    if (mConfig.AttributesViewFilters.DateFilter != null)
                    {
                        queryPanel.LoadQuery(
                            QueryConstants.BuildQueryFromDateFilter(
                                DEFAULT_ATTRIBUTES_QUERY,
                                mConfig.AttributesViewFilters.DateFilter));
                    }

                    // Help is given the unfiltered count from mAttributes, not the number of rows
                    // left after filtering.
                    ShowHelp.ForQueryView(
                        wkInfo, guiHelp, ViewType.AttributesView,
                        mAttributes.Count,
                        mGetFilterText.Get(), query, helpPanel, false);
                }
                finally
                {
                    progressControls.HideProgress();
                    mbIsUpdating = false;
                }
            });
        }

        RepositorySpec IGetRepositorySpec.Get()
        {
            return mRepSpec;
        }

        /// <summary>
        /// Refilters the last stored results with the current view filters (none if the
        /// configuration is not loaded) and refills the table, so filter changes need no new query.
        /// </summary>
        internal void UpdateView(
            IPlasticTable<object> table,
            List<object> attributesToSelect = null)
        {
            List<object> filteredAttributes = QueryViewsOperations.FilterObjects(
                mAttributes,
                null,
                mConfig?.AttributesViewFilters);

            table.FillEntriesAndSelectRows(
                filteredAttributes,
                attributesToSelect,
                mGetFilterText.Get());
        }

        internal void ShowContentOrEmptyState(IEnumerable<object> items)
        {

            // Any item shows the content panel; only an empty result reaches the empty-state
            // logic.
            if (items.Count() > 0)
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            bool isDefaultQuery =
                mGetQueryText.Get() == DEFAULT_ATTRIBUTES_QUERY;

            // A query that differs from the default counts as a filter; for example, adding a
            // where clause to the default query makes hasFilters true, so the warning text and
            // reset button are shown.
            bool hasFilters = HasFiltersApplied() || !isDefaultQuery;

            mShowContentView.ShowEmptyStatePanel(
                hasFilters ?
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.FilterEmptyStateWarning) :
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.AttributesEmptyState),
                hasFilters);
        }

        /// <summary>
        /// The filter text is cleared even before the configuration is loaded. Date and user
        /// filters are cleared and saved only when it exists.
        /// </summary>
        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            mGetFilterText.Clear();
            if (mConfig == null)
                return;

            mConfig.AttributesViewFilters.DateFilter = null;
            mConfig.AttributesViewFilters.UserFilter = null;
            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// Filter text, then the date filter, then the user filter; the first one set returns true.
        /// </summary>
        bool HasFiltersApplied()
        {
            if (!string.IsNullOrEmpty(mGetFilterText.Get()))
                return true;

            if (mConfig == null)
                return false;

            if (mConfig.AttributesViewFilters.DateFilter != null)
                return true;

            if (mConfig.AttributesViewFilters.UserFilter != null)
                return true;

            return false;
        }

        internal interface IShowContentView
        {
            void ShowContentPanel();

            void ShowEmptyStatePanel(
                string explanationText,
                bool showResetFilterButton);
        }

        List<object> mAttributes = new List<object>();
        bool mbIsUpdating = false;

        WorkspaceUIConfiguration mConfig;
        RepositorySpec mRepSpec;

        readonly IGetQueryText mGetQueryText;
        readonly IGetFilterText mGetFilterText;
        readonly IShowContentView mShowContentView;

        /// <summary>
        /// Compared by exact string equality, so any extra whitespace or wording counts as a custom
        /// query.
        /// </summary>
        const string DEFAULT_ATTRIBUTES_QUERY = "find attributetype";
    }
}
