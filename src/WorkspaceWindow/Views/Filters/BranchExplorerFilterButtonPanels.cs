/*
 * Provides the popups and buttons of the display filters, where a FilterButtonPanel pairs a button
 * with a FilterPopup that opens below it. The base popup lists key/value entries in a ListBox and
 * turns a selection change into the list of picked values. It hands these to the subclass's Apply,
 * saves the workspace UI configuration and, unless Apply returns true, asks the view to re-apply
 * filters. The branch and user popups allow several picks and write a BranchFilter or UserFilter
 * into the display options. The date popup takes one pick and writes either those options or, for
 * a query view, that view's own filters. Picks have no effect until SetWorkspaceUIConfiguration is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// A filter of the branch explorer: a button showing the filter in use, opening a list to
    /// pick another. The pick is kept in the workspace's settings and the view applies it.
    /// </summary>
    internal abstract class FilterPopup : Popup
    {
        internal ListBox ListBox { get { return mListBox; } }

        /// <summary>
        /// mode sets whether one or several entries can be picked; with Single, a pick also closes
        /// the popup.
        /// </summary>
        protected FilterPopup(
            WorkspaceInfo wkInfo, FiltersPanel.IFilterableView filterableView, SelectionMode mode)
        {
            mWkInfo = wkInfo;
            mFilterableView = filterableView;

            Placement = PlacementMode.Bottom;
            // Clicking outside the popup closes it.
            IsLightDismissEnabled = true;

            mListBox = new ListBox();
            mListBox.SelectionMode = mode;
            // Long lists scroll instead of growing the popup past 400 units.
            mListBox.MaxHeight = 400;

            Border border = new Border();
            border.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Background);
            border.Child = mListBox;
            Child = border;

            mListBox.SelectionChanged += ListBox_SelectionChanged;
        }

        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            // Until this is called, every selection change is ignored.
            mConfig = config;
        }

        protected void SetEntries(IEnumerable<KeyValuePair<string, object>> entries)
        {
            // Replacing ItemsSource can raise SelectionChanged, so the flag makes the handler skip
            // it; finally clears the flag even if building the items fails.
            mbIsFilling = true;
            try
            {
                // The key becomes the shown text and the value travels in Tag, read back by the
                // selection handler; the 'all' entries carry null.
                mListBox.ItemsSource = entries.Select(
                    entry => new ListBoxItem { Content = entry.Key, Tag = entry.Value }).ToList();
            }
            finally
            {
                mbIsFilling = false;
            }
        }

        // Returns whether the whole tree must be fetched again.
        protected abstract bool Apply(DisplayOptions options, List<object> selected);

        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbIsFilling || mConfig == null)
                return;

            // Tags are taken in SelectedItems order, and a null tag marks an 'all' entry.
            List<object> selected = mListBox.SelectedItems.Cast<ListBoxItem>()
                .Select(item => item.Tag).ToList();

            // a single pick is done once made
            if (mListBox.SelectionMode == SelectionMode.Single)
                IsOpen = false;

            // The configuration is saved after Apply changes it, whatever Apply returns.
            bool bRefresh = Apply(mConfig.DisplayOptions, selected);
            mConfig.Save(mWkInfo);

            // A true result means the tree is fetched again, so re-filtering the loaded rows is
            // skipped.
            if (!bRefresh)
                mFilterableView.ApplyFilter(false);
        }

        protected FiltersPanel.IFilterableView FilterableView { get { return mFilterableView; } }

        WorkspaceUIConfiguration mConfig;
        bool mbIsFilling;

        readonly ListBox mListBox;
        readonly WorkspaceInfo mWkInfo;
        readonly FiltersPanel.IFilterableView mFilterableView;
    }

    /// <summary>
    /// Allows several branches to be picked; entries are 'show all', then 'current branch' when one
    /// is known, then each branch by name.
    /// </summary>
    internal class BranchFilterPopup : FilterPopup
    {
        internal BranchFilterPopup(WorkspaceInfo wkInfo, FiltersPanel.IFilterableView filterableView)
            : base(wkInfo, filterableView, SelectionMode.Multiple)
        {
        }

        internal void SetData(List<BranchFilterModel> branches, BranchFilterModel workingBranch)
        {
            // A null list counts as empty; the list is kept so UpdateCurrentModel can rebuild the
            // entries on its own.
            mBranches = branches ?? new List<BranchFilterModel>();
            UpdateCurrentModel(workingBranch);
        }

        // The working branch the "current branch" entry stands for.
        internal void UpdateCurrentModel(BranchFilterModel workingBranch)
        {
            List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();
            entries.Add(Entry(PlasticLocalization.Name.ShowAllBranches, null));

            // Without a working branch, the 'current branch' entry is left out.
            if (workingBranch != null)
                entries.Add(Entry(PlasticLocalization.Name.CurrentBranch, workingBranch));

            entries.AddRange(mBranches.Select(
                branch => new KeyValuePair<string, object>(branch.Name, branch)));

            // Kept so Apply can recognise a lone pick of this branch and call the filter 'current
            // branch'.
            mWorkingBranch = workingBranch;
            SetEntries(entries);
        }

        protected override bool Apply(DisplayOptions options, List<object> selected)
        {
            List<BranchFilterModel> branches = selected.OfType<BranchFilterModel>().ToList();

            // Picking nothing, or the 'show all' entry alone or with branches, removes the branch
            // filter.
            if (branches.Count == 0 || selected.Contains(null))
            {
                options.BranchFilter = null;
                return false;
            }

            // Example: picking only the working branch gives the localized current-branch text;
            // picking a, b and c in that order gives "a +2".
            string name = branches.Count == 1 && branches[0] == mWorkingBranch ?
                PlasticLocalization.GetString(PlasticLocalization.Name.CurrentBranch) :
                GetFilterName(branches.Select(branch => branch.Name).ToList());

            options.BranchFilter = new BranchFilter(
                branches.Select(branch => branch.Guid).ToList(),
                branches.Select(branch => branch.Name).ToList(),
                name);
            // Branch filtering never asks for a new fetch; the view re-filters the loaded tree.
            return false;
        }

        List<BranchFilterModel> mBranches = new List<BranchFilterModel>();
        BranchFilterModel mWorkingBranch;

        internal static KeyValuePair<string, object> Entry(PlasticLocalization.Name text, object value)
        {
            return new KeyValuePair<string, object>(PlasticLocalization.GetString(text), value);
        }

        // "task +2" for three names starting with task.
        internal static string GetFilterName(List<string> names)
        {
            // Needs at least one name; both callers reach this only after checking that the picked
            // list is not empty.
            return names.Count == 1 ? names[0] : names[0] + " +" + (names.Count - 1);
        }
    }

    /// <summary>
    /// Same shape as the branch popup, with 'all users' and 'current user' entries, and it reuses
    /// the branch popup's entry and name helpers.
    /// </summary>
    internal class UserFilterPopup : FilterPopup
    {
        internal UserFilterPopup(WorkspaceInfo wkInfo, FiltersPanel.IFilterableView filterableView)
            : base(wkInfo, filterableView, SelectionMode.Multiple)
        {
        }

        internal void SetData(List<UserFilterModel> users, UserFilterModel currentUser)
        {
            List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();
            entries.Add(BranchFilterPopup.Entry(PlasticLocalization.Name.AllUsersFilterName, null));

            if (currentUser != null)
                entries.Add(BranchFilterPopup.Entry(PlasticLocalization.Name.CurrentUserFilterName, currentUser));

            // A null users list adds no user entries.
            entries.AddRange((users ?? new List<UserFilterModel>()).Select(
                user => new KeyValuePair<string, object>(user.Name, user)));

            SetEntries(entries);
        }

        protected override bool Apply(DisplayOptions options, List<object> selected)
        {
            List<UserFilterModel> users = selected.OfType<UserFilterModel>().ToList();

            // Picking nothing, or the 'all users' entry at all, removes the user filter.
            if (users.Count == 0 || selected.Contains(null))
            {
                options.UserFilter = null;
                return false;
            }

            // Holds each picked user value with a name such as "x +1" for two users.
            options.UserFilter = new UserFilter(
                users.Select(user => user.User).ToList(),
                BranchFilterPopup.GetFilterName(users.Select(user => user.Name).ToList()));
            // User filtering never asks for a new fetch.
            return false;
        }
    }

    /// <summary>
    /// The date changesets are loaded since: a change loads the tree again.
    /// </summary>
    internal class DateFilterPopup : FilterPopup
    {
        /// <summary>
        /// Only query views pass getViewFilters; when it is null, the pick goes into the branch
        /// explorer's display options.
        /// </summary>
        internal DateFilterPopup(
            WorkspaceInfo wkInfo,
            FiltersPanel.IFilterableView filterableView,
            Func<DisplayFilters> getViewFilters = null)
            : base(wkInfo, filterableView, SelectionMode.Single)
        {
            mGetViewFilters = getViewFilters;
            // Every SinceTimeType value becomes an entry, in enum order, labelled by GetText.
            SetEntries(Enum.GetValues<SinceTimeType>().Select(
                since => new KeyValuePair<string, object>(GetText(since), since)));
        }

        internal static string GetText(SinceTimeType since)
        {
            switch (since)
            {
                case SinceTimeType.OneWeekAgo:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterOneWeekAgo);
                case SinceTimeType.OneMonthAgo:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterOneMonthAgo);
                case SinceTimeType.ThreeMonthsAgo:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterThreeMonthsAgo);
                case SinceTimeType.SixMonthsAgo:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterSixMonthsAgo);
                case SinceTimeType.OneYearAgo:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterOneYearAgo);
                // NoFilter, and any value not listed above, show the no-filter text.
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterNoFilter);
            }
        }

        protected override bool Apply(DisplayOptions options, List<object> selected)
        {
            // An emptied selection changes nothing and asks for no reload.
            if (selected.Count == 0)
                return false;

            // A single-selection list yields at most one tag, and each tag here is a
            // SinceTimeType.
            DateFilter newFilter = new DateFilter { SinceTimeType = (SinceTimeType)selected[0] };

            // a query view keeps its own date filter when it runs the new query
            if (mGetViewFilters != null)
            {
                // The view's filters are null when no configuration is set, and the view is then
                // asked with a null old filter.
                DisplayFilters viewFilters = mGetViewFilters();

                // When the view returns false, its stored filter and the button text stay as they
                // were.
                if (!FilterableView.ApplyDateFilter(viewFilters?.DateFilter, newFilter))
                    return true;

                // The stored filter and the button label change only after the view accepts; the
                // button is this popup's placement target, set by FilterButtonPanel.
                if (viewFilters != null)
                    viewFilters.DateFilter = newFilter;

                ((Button)PlacementTarget).Content = GetText(newFilter.SinceTimeType);
                // Returning true skips the base's re-filter, since the view has already handled
                // the change.
                return true;
            }

            // The old filter is kept so the view can compare it with the new one, and the view's
            // answer tells the base whether the tree is loaded again.
            DateFilter oldFilter = options.DateFilter;
            options.DateFilter = newFilter;

            return FilterableView.ApplyDateFilter(oldFilter, options.DateFilter);
        }

        readonly Func<DisplayFilters> mGetViewFilters;
    }

    /// <summary>
    /// Starts with an empty button text, which FiltersPanel.LoadConfiguration fills in later.
    /// </summary>
    internal class FilterButtonPanel<TPopup> : StackPanel where TPopup : FilterPopup
    {
        internal TPopup FilterPopup { get { return mFilterPopup; } }
        internal Button Button { get { return mButton; } }

        internal FilterButtonPanel(TPopup filterPopup)
        {
            mButton = ControlBuilder.Buttons.CreateButton(string.Empty);
            mFilterPopup = filterPopup;
            // The popup opens relative to the button, and DateFilterPopup casts this target to
            // Button.
            mFilterPopup.PlacementTarget = mButton;

            mEventExceptionsCatcher.SetClickEvent(mButton, Button_Click);

            Children.Add(mButton);
            Children.Add(mFilterPopup);
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only opens the popup; it closes on light dismiss or, for single selection, after a
            // pick.
            mFilterPopup.IsOpen = true;
        }

        readonly Button mButton;
        readonly TPopup mFilterPopup;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
