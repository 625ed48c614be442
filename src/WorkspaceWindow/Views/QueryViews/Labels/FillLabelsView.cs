/*
 * Loads labels for a query view on a background thread and fills a table with them after applying
 * the filters saved in the workspace UI configuration. FillView runs the query, resolves users,
 * the current user, the working branch and the label branches, then on completion refreshes the
 * table, the filters panel, the query panel and the help panel. The loaded labels, branches,
 * configuration and repository spec are kept in fields. UpdateView, ShowContentOrEmptyState and
 * the IGetRepositorySpec getter read those fields, so they reflect the last completed fill. A flag
 * blocks a second fill while one is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AvaloniaEdit.Utils;
using Codice;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;

using AppUiFramework.Help;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels
{
    internal class FillLabelsView : QueryViewTableDefinition.IGetRepositorySpec
    {
        internal bool IsUpdating { get { return mbIsUpdating; } }

        internal FillLabelsView(
            WorkspaceInfo wkInfo,
            GuiHelp guiHelp,
            GuiHelpEvents guiHelpEvents,
            IGetQueryText getQueryText,
            IGetFilterText getFilterText,
            IShowContentView showContentView)
        {
            mWkInfo = wkInfo;
            mGuiHelp = guiHelp;
            mGuiHelpEvents = guiHelpEvents;
            mGetQueryText = getQueryText;
            mGetFilterText = getFilterText;
            mShowContentView = showContentView;
        }

        internal void InitializeFiltersAndFillView(
            IPlasticTable<object> table, IProgressControls progressControls, HelpPanel helpPanel,
            FiltersPanel filtersPanel, QueryPanel queryPanel, List<object> labelsToSelect)
        {
            // Delegates unchanged to FillView.
            FillView(table, progressControls, helpPanel, filtersPanel, queryPanel, labelsToSelect);
        }

        internal void FillView(
            IPlasticTable<object> table,
            IProgressControls progressControls,
            HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            List<object> labelsToSelect)
        {
            // Copies taken for the delegates below, which may run after the fields change.
            WorkspaceInfo wkInfo = mWkInfo;
            GuiHelp guiHelp = mGuiHelp;
            GuiHelpEvents guiHelpEvents = mGuiHelpEvents;

            string query = mGetQueryText.Get();

            // On the first call mConfig is still null, so the reset check only applies once a fill
            // has loaded the configuration. If the user declines the reset, the view is not
            // refreshed.
            if (mConfig != null && QueryViewsOperations.ShouldResetDisplayFilters(
                    query, "find label", mConfig.LabelsViewFilters))
            {
                if (!FilterWarningDialog.UserWantsToResetFilters())
                    return;

                ResetFilters(wkInfo);
            }

            // The reentrance guard comes after the reset prompt, so a reset can still be saved
            // while a fill is running. It is cleared only in the completion delegate's finally
            // block.
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.UpdatingLabelsList));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            QueryResult queryResult = null;
            List<ResolvedUser> availableUsers = new List<ResolvedUser>();
            ResolvedUser currentUser = null;
            BranchInfo currentBranch = null;
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The configuration is loaded once, and only when a filters panel exists.
                    // Without one, mConfig stays null and no saved filters are ever applied.
                    if (mConfig == null &&
                        filtersPanel != null)
                    {
                        mConfig = WorkspaceUIConfiguration.Get(wkInfo);
                        filtersPanel.SetWorkspaceUIConfiguration(mConfig);
                    }

                    queryResult = PlasticGui.Plastic.API.FindQuery(
                        wkInfo, query);

                    // One repository yields plain object infos. Several yield extended infos,
                    // which presumably carry their repository.
                    mLabels = queryResult.RepInfos.Length == 1
                        ? ViewQueryResult.BuildRepObjectInfos(queryResult)
                        : ViewQueryResult.BuildExtendedRepObjectInfos(queryResult);

                    // Null when the result spans several repositories or none. The
                    // IGetRepositorySpec getter then returns null.
                    mRepSpec = queryResult.RepInfos.Length == 1 ?
                        queryResult.RepInfos[0].GetRepSpec() : null;

                    if (mConfig != null)
                    {
                        availableUsers.AddRange(QueryViewsOperations.
                            ResolveUsers(queryResult));

                        QueryViewsOperations.UpdateFilterUserNames(mConfig,
                            mConfig.LabelsViewFilters.UserFilter,
                            availableUsers);

                        // Uses the server of the queried repository, or the workspace's root
                        // repository server when mRepSpec is null.
                        currentUser = PlasticGui.Plastic.API.GetCurrentUser(
                            mRepSpec?.Server ??
                                PlasticGui.Plastic.API.GetRootRepositoryInfo(
                                    wkInfo.ClientPath).Server);
                    }

                    currentBranch = QueryViewsOperations.
                        CalculateWorkingObject(wkInfo)?.BranchInfo;

                    // May rewrite and save the configuration from this background thread before
                    // the branch names are refreshed.
                    UpdateWorkingBranchInBranchFilter(currentBranch, wkInfo);

                    mBranches = QueryViewsOperations.LoadBranchesFromQueryResult(queryResult);
                    UpdateFilterBranchNames(mConfig, mBranches);
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        // On failure the error is shown and nothing is updated. The finally block
                        // still hides the progress and clears the busy flag.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        // Records the "labels-no-empty" help event only when Result holds more
                        // than one entry.
                        if (queryResult.Result.Length > 1)
                            guiHelpEvents.AddGuiEvent("labels-no-empty", DateTime.Now);

                        UpdateView(table, labelsToSelect);

                        if (filtersPanel != null)
                        {
                            filtersPanel.SetData(
                                UserFilterModel.ToModel(availableUsers),
                                UserFilterModel.ToModel(currentUser),
                                BranchFilterModel.ToModel(mBranches, currentBranch),
                                BranchFilterModel.ToModel(currentBranch),
                                null);

                            // The data is set before LoadConfiguration so that the loaded filter
                            // state can refer to the available users and branches.
                            filtersPanel.LoadConfiguration();
                        }

                        // A saved date filter is shown in the query panel as a query built from it
                        // on "find label".
                        if (mConfig?.LabelsViewFilters.DateFilter != null)
                        {
                            queryPanel.LoadQuery(
                                QueryConstants.BuildQueryFromDateFilter(
                                    "find label",
                                    mConfig.LabelsViewFilters.DateFilter));
                        }

                        // Help receives the unfiltered label count, not the number of rows shown.
                        ShowHelp.ForQueryView(
                            wkInfo,
                            guiHelp,
                            ViewType.BrowseLabelView,
                            mLabels.Count,
                            mGetFilterText.Get(),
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
            return mRepSpec;
        }

        internal void UpdateView(
            IPlasticTable<object> table,
            List<object> labelsToSelect = null)
        {
            // Filters the labels from the last completed fill. With no configuration, no saved
            // filters apply. labelsToSelect may be null.
            List<object> labels = QueryViewsOperations.FilterObjects(
                mLabels,
                mBranches,
                mConfig?.LabelsViewFilters);

            table.FillEntriesAndSelectRows(labels, labelsToSelect, mGetFilterText.Get());
        }

        internal void ShowContentOrEmptyState(IEnumerable<object> items)
        {
            if (mShowContentView == null)
                return;

            // Count() enumerates the whole sequence. Any item shows the content panel.
            if (items.Count() > 0)
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            string queryText = mGetQueryText.Get();
            bool isDefaultQuery = queryText == "find label";
            // A non-default query counts as a filter. For example, "find label where ..." with no
            // saved filters still gives NoResults and the reset button, while plain "find label"
            // with no filters gives NoLabels.
            bool hasFilters = HasFiltersApplied() || !isDefaultQuery;

            mShowContentView.ShowEmptyStatePanel(
                hasFilters ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoResults) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoLabels),
                hasFilters);
        }

        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            // The text filter is cleared even before the configuration is loaded. The saved
            // filters are cleared and persisted only when it is.
            mGetFilterText.Clear();

            if (mConfig == null)
                return;

            mConfig.LabelsViewFilters.DateFilter = null;
            mConfig.LabelsViewFilters.BranchFilter = null;
            mConfig.LabelsViewFilters.UserFilter = null;
            mConfig.Save(wkInfo);
        }

        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText, bool showResetFilterButton);
        }

        private bool HasFiltersApplied()
        {
            // Checked in order: text filter, then the date, branch and user filters. The first one
            // set returns true.
            if (!string.IsNullOrEmpty(mGetFilterText.Get()))
                return true;

            if (mConfig == null)
                return false;

            if (mConfig.LabelsViewFilters.DateFilter != null)
                return true;

            if (mConfig.LabelsViewFilters.BranchFilter != null)
                return true;

            if (mConfig.LabelsViewFilters.UserFilter != null)
                return true;

            return false;
        }

        /// <summary>
        /// Keeps a "working branch" filter pointing at the current branch. For example, after a
        /// switch from branch A to branch B, a filter that contains only A's GUID is replaced by
        /// one for B and saved. If the filter already contains B's GUID, nothing is rewritten.
        /// </summary>
        private void UpdateWorkingBranchInBranchFilter(BranchInfo workingBranchInfo, WorkspaceInfo wkInfo)
        {
            if (workingBranchInfo == null)
                return;

            if (mConfig == null)
                return;

            if (!QueryViewsOperations.IsWorkingBranchFilter(mConfig.LabelsViewFilters.BranchFilter))
                return;

            if (mConfig.LabelsViewFilters.BranchFilter.Contains(workingBranchInfo.GUID))
                return;

            mConfig.LabelsViewFilters.BranchFilter = new BranchFilter(
                new List<Guid>() { workingBranchInfo.GUID },
                new List<string>() { workingBranchInfo.Name },
                PlasticLocalization.GetString(PlasticLocalization.Name.WorkingBranchFilter));

            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// Refreshes the stored branch names from the loaded branches, both in the labels filter
        /// and in every entry of config.BranchFilters.
        /// </summary>
        private static void UpdateFilterBranchNames(WorkspaceUIConfiguration config, List<BranchInfo> branches)
        {
            if (config == null)
                return;

            config.LabelsViewFilters.BranchFilter?.UpdateBranchNames(branches);

            foreach (BranchFilter branchFilter in config.BranchFilters)
            {
                branchFilter.UpdateBranchNames(branches);
            }
        }

        /// <summary>
        /// Null until the first fill that has a filters panel. After that it is shared by every
        /// method here.
        /// </summary>
        private WorkspaceUIConfiguration mConfig;
        private Codice.CM.Common.RepositorySpec mRepSpec;
        /// <summary>
        /// Set on the UI thread in FillView and cleared in the completion delegate's finally block.
        /// </summary>
        private bool mbIsUpdating;

        private readonly IGetQueryText mGetQueryText;
        private readonly IGetFilterText mGetFilterText;
        private readonly IShowContentView mShowContentView;
        private readonly WorkspaceInfo mWkInfo;
        private readonly GuiHelp mGuiHelp;
        private readonly GuiHelpEvents mGuiHelpEvents;

        /// <summary>
        /// Written by the background delegate and read by UpdateView. Until the first fill
        /// completes, both lists are empty.
        /// </summary>
        private List<object> mLabels = new List<object>();
        private List<BranchInfo> mBranches = new List<BranchInfo>();
    }
}
