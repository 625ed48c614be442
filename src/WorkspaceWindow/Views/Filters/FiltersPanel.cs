/*
 * Builds the filter bar of a view in one of two shapes, chosen in the constructor by view type.
 * For the branch explorer it holds user, branch, date and other filter buttons, whose popups write
 * into the configuration's DisplayOptions. For any other view it shows the user and branch filter
 * names as text, plus a date button that stays hidden until filters exist and whose popup writes
 * into that view's own DisplayFilters. SetWorkspaceUIConfiguration hands the configuration to the
 * popups, SetData fills the user and branch lists, and LoadConfiguration puts the current values
 * on the texts and buttons. Nothing from the configuration is shown until it has been set.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// The display filters of a query view (user, branch and date), read from and kept in the
    /// workspace's view settings; the view re-shows its rows when they change.
    /// </summary>
    internal class FiltersPanel : StackPanel, IDisposable
    {
        /// <summary>
        /// Implemented by the view: ApplyFilter re-shows rows and gets true when data must be
        /// fetched again, and ApplyDateFilter gets the old and new date filters and returns a bool
        /// the date popup passes on.
        /// </summary>
        internal interface IFilterableView
        {
            void ApplyFilter(bool bRefreshView);
            bool ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter);
        }

        internal List<UserFilterModel> AvailableUsers { get { return mAvailableUsers; } }
        internal List<BranchFilterModel> AvailableBranches { get { return mAvailableBranches; } }
        internal OtherFilterButtonPanel OtherFilterButtonPanel { get { return mOtherFilterButtonPanel; } }
        internal FilterButtonPanel<UserFilterPopup> UserFilterButtonPanel { get { return mUserFilterButtonPanel; } }
        internal FilterButtonPanel<BranchFilterPopup> BranchFilterButtonPanel { get { return mBranchFilterButtonPanel; } }
        internal FilterButtonPanel<DateFilterPopup> DateFilterButtonPanel { get { return mDateFilterButtonPanel; } }

        internal FiltersPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            PlasticGui.WorkspaceWindow.Filters.FilterableViewType viewType,
            IFilterableView filterableView)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mViewType = viewType;
            mFilterableView = filterableView;

            Orientation = Orientation.Horizontal;
            Spacing = 10;

            // The two texts are kept only for query views; the branch explorer path removes them
            // again below.
            Children.Add(mUserFilterText);
            Children.Add(mBranchFilterText);

            if (viewType != PlasticGui.WorkspaceWindow.Filters.FilterableViewType.BranchExplorer)
            {
                // the date of a query view is picked from a list too; the view keeps it
                mDateFilterButtonPanel = new FilterButtonPanel<DateFilterPopup>(
                    new DateFilterPopup(wkInfo, filterableView, GetDisplayFilters));
                // Stays hidden until LoadConfiguration finds view filters to show.
                mDateFilterButtonPanel.IsVisible = false;
                Children.Add(mDateFilterButtonPanel);
                // Query views return here, so their user, branch and other panels stay null; later
                // methods test those fields to tell the two shapes apart.
                return;
            }

            // Removes the two text blocks added above.
            Children.Clear();

            mUserFilterButtonPanel = new FilterButtonPanel<UserFilterPopup>(
                new UserFilterPopup(wkInfo, filterableView));
            mBranchFilterButtonPanel = new FilterButtonPanel<BranchFilterPopup>(
                new BranchFilterPopup(wkInfo, filterableView));
            mDateFilterButtonPanel = new FilterButtonPanel<DateFilterPopup>(
                new DateFilterPopup(wkInfo, filterableView));
            mOtherFilterButtonPanel = new OtherFilterButtonPanel(wkInfo, filterableView);

            Children.Add(mUserFilterButtonPanel);
            Children.Add(mBranchFilterButtonPanel);
            Children.Add(mDateFilterButtonPanel);
            Children.Add(mOtherFilterButtonPanel);
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;

            // The date popup exists in both shapes, so it gets the configuration either way; the
            // other popups exist only in the branch explorer shape.
            mDateFilterButtonPanel?.FilterPopup.SetWorkspaceUIConfiguration(config);

            if (mOtherFilterButtonPanel == null)
                return;

            mUserFilterButtonPanel.FilterPopup.SetWorkspaceUIConfiguration(config);
            mBranchFilterButtonPanel.FilterPopup.SetWorkspaceUIConfiguration(config);
            mDateFilterButtonPanel.FilterPopup.SetWorkspaceUIConfiguration(config);
            mOtherFilterButtonPanel.SetWorkspaceUIConfiguration(config);
        }

        internal void SetData(
            List<UserFilterModel> availableUsers,
            UserFilterModel currentUser,
            List<BranchFilterModel> availableBranches,
            BranchFilterModel workingBranch,
            DateFilter posDateFilter)
        {
            // The lists are stored in both shapes but are pushed into popups only in the branch
            // explorer shape.
            mAvailableUsers = availableUsers;
            mCurrentUser = currentUser;
            mAvailableBranches = availableBranches;
            mWorkingBranch = workingBranch;

            if (mUserFilterButtonPanel == null)
                return;

            mUserFilterButtonPanel.FilterPopup.SetData(availableUsers, currentUser);
            mBranchFilterButtonPanel.FilterPopup.SetData(availableBranches, workingBranch);
        }

        /// <summary>
        /// Shows the filters the view has now.
        /// </summary>
        internal void LoadConfiguration()
        {
            // For the branch explorer, the view type matches no case in GetDisplayFilters, so
            // filters is null and both texts are set empty.
            DisplayFilters filters = GetDisplayFilters();

            mUserFilterText.Text = filters == null || filters.UserFilter == null ?
                string.Empty : filters.UserFilter.FilterName;
            mBranchFilterText.Text = filters == null || filters.BranchFilter == null ?
                string.Empty : filters.BranchFilter.FilterName;
            // In the query-view shape, the date button is shown only when the view has filters and
            // is labelled with their date or the no-filter text.
            if (mOtherFilterButtonPanel == null && mDateFilterButtonPanel != null)
            {
                mDateFilterButtonPanel.IsVisible = filters != null;
                mDateFilterButtonPanel.Button.Content = DateFilterPopup.GetText(
                    filters == null || filters.DateFilter == null ?
                        SinceTimeType.NoFilter : filters.DateFilter.SinceTimeType);
            }

            // The rest needs the branch explorer shape and a configuration.
            if (mOtherFilterButtonPanel == null || mConfig == null)
                return;

            DisplayOptions options = mConfig.DisplayOptions;
            // A null filter shows the 'all' text; otherwise the button shows the name the popup
            // stored, such as "x +2".
            mUserFilterButtonPanel.Button.Content = options.UserFilter == null ?
                PlasticLocalization.GetString(PlasticLocalization.Name.AllUsersFilterName) :
                options.UserFilter.FilterName;
            mBranchFilterButtonPanel.Button.Content = options.BranchFilter == null ?
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowAllBranches) :
                options.BranchFilter.FilterName;
            mDateFilterButtonPanel.Button.Content = DateFilterPopup.GetText(
                options.DateFilter == null ? SinceTimeType.NoFilter : options.DateFilter.SinceTimeType);
            mOtherFilterButtonPanel.LoadConfiguration();
        }

        public void Dispose()
        {
            // Removes the child controls; nothing else is released.
            Children.Clear();
        }

        /// <summary>
        /// Gives the view's filters from the configuration for the six query view types, and null
        /// without a configuration or for any other type, the branch explorer included.
        /// </summary>
        DisplayFilters GetDisplayFilters()
        {
            if (mConfig == null)
                return null;

            switch (mViewType)
            {
                case PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Branches:
                    return mConfig.BranchesViewFilters;
                case PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Changesets:
                    return mConfig.ChangesetsViewFilters;
                case PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Labels:
                    return mConfig.LabelsViewFilters;
                case PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Shelves:
                    return mConfig.ShelvesViewFilters;
                case PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Attributes:
                    return mConfig.AttributesViewFilters;
                case PlasticGui.WorkspaceWindow.Filters.FilterableViewType.MergeRequestsView:
                    return mConfig.MergeRequestsViewFilters;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Null until SetWorkspaceUIConfiguration, and while null GetDisplayFilters returns null.
        /// </summary>
        WorkspaceUIConfiguration mConfig;
        RepositorySpec mRepSpec;
        List<UserFilterModel> mAvailableUsers = new List<UserFilterModel>();
        List<BranchFilterModel> mAvailableBranches = new List<BranchFilterModel>();
        UserFilterModel mCurrentUser;
        BranchFilterModel mWorkingBranch;

        /// <summary>
        /// In the query-view shape all four are null except the date panel.
        /// </summary>
        OtherFilterButtonPanel mOtherFilterButtonPanel;
        FilterButtonPanel<UserFilterPopup> mUserFilterButtonPanel;
        FilterButtonPanel<BranchFilterPopup> mBranchFilterButtonPanel;
        FilterButtonPanel<DateFilterPopup> mDateFilterButtonPanel;

        readonly TextBlock mUserFilterText = new TextBlock();
        readonly TextBlock mBranchFilterText = new TextBlock();

        readonly WorkspaceInfo mWkInfo;
        readonly PlasticGui.WorkspaceWindow.Filters.FilterableViewType mViewType;
        readonly IFilterableView mFilterableView;
    }
}
