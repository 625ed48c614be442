/*
 * A button opens a popup of four toggle switches bound to the branch explorer's DisplayOptions.
 * LoadConfiguration copies the options into the switches. A click on any switch copies all four
 * back, saves the workspace UI configuration and asks the view to apply the filter, asking for a
 * new fetch only when the hidden branches switch changed. Both directions need
 * SetWorkspaceUIConfiguration first, and without a configuration they do nothing.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// The branch explorer's other filters: a button that opens a popup with a switch each for
    /// only relevant changesets, branches pending to merge, related branches and hidden branches.
    /// </summary>
    internal class OtherFilterButtonPanel : StackPanel
    {
        internal OtherFilterPopup FilterPopup { get { return mFilterPopup; } }

        /// <summary>
        /// The button text is fixed; unlike FilterButtonPanel, it does not show the current choice.
        /// </summary>
        internal OtherFilterButtonPanel(
            WorkspaceInfo wkInfo,
            FiltersPanel.IFilterableView filterableView)
        {
            mButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OtherFiltersButton));
            mFilterPopup = new OtherFilterPopup(wkInfo, filterableView);
            // The popup opens below this button.
            mFilterPopup.PlacementTarget = mButton;

            mEventExceptionsCatcher.SetClickEvent(mButton, Button_Click);

            Children.Add(mButton);
            Children.Add(mFilterPopup);
        }

        /// <summary>
        /// Only forwards to the popup, which stores the configuration for loading and for clicks.
        /// </summary>
        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mFilterPopup.SetWorkspaceUIConfiguration(config);
        }

        internal void LoadConfiguration()
        {
            mFilterPopup.LoadConfiguration();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            mFilterPopup.IsOpen = true;
        }

        readonly Button mButton;
        readonly OtherFilterPopup mFilterPopup;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }

    /// <summary>
    /// Each switch sets its display option, keeps it in the workspace's settings and has the view
    /// apply it: hidden branches are fetched again, the rest only lay out the loaded tree again.
    /// </summary>
    internal class OtherFilterPopup : Popup
    {
        internal ToggleSwitch RelevantChangesToggleSwitch { get { return mRelevantChangesToggleSwitch; } }
        internal ToggleSwitch PendingToMergeToggleSwitch { get { return mPendingToMergeToggleSwitch; } }
        internal ToggleSwitch RelatedBranchesToggleSwitch { get { return mRelatedBranchesToggleSwitch; } }
        internal ToggleSwitch HiddenBranchesToggleSwitch { get { return mHiddenBranchesToggleSwitch; } }

        internal OtherFilterPopup(
            WorkspaceInfo wkInfo,
            FiltersPanel.IFilterableView filterableView)
        {
            mWkInfo = wkInfo;
            mFilterableView = filterableView;

            Placement = PlacementMode.Bottom;
            // Clicking outside the popup closes it.
            IsLightDismissEnabled = true;

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;
            panel.Spacing = 5;

            // The switches are stacked top to bottom in the order they are built.
            mRelevantChangesToggleSwitch = BuildToggleSwitch(
                panel, PlasticLocalization.Name.OnlyRelevantChangesetsFilter);
            mPendingToMergeToggleSwitch = BuildToggleSwitch(
                panel, PlasticLocalization.Name.PendingToMergeBranchesFilter);
            mRelatedBranchesToggleSwitch = BuildToggleSwitch(
                panel, PlasticLocalization.Name.RelatedBranchesFilter);
            mHiddenBranchesToggleSwitch = BuildToggleSwitch(
                panel, PlasticLocalization.Name.ShowHiddenBranches);

            Border border = new Border();
            border.Padding = new Avalonia.Thickness(10);
            border.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Background);
            border.Child = panel;
            Child = border;
        }

        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        internal void LoadConfiguration()
        {
            if (mConfig == null)
                return;

            DisplayOptions options = mConfig.DisplayOptions;
            // Setting IsChecked in code raises no Click, so loading neither saves nor re-applies.
            mRelevantChangesToggleSwitch.IsChecked = options.DisplayOnlyRelevantChangesets;
            mPendingToMergeToggleSwitch.IsChecked = options.DisplayOnlyPendingToMergeBranches;
            mRelatedBranchesToggleSwitch.IsChecked = options.ShowRelatedBranches;
            mHiddenBranchesToggleSwitch.IsChecked = options.ShowHiddenBranches;
        }

        ToggleSwitch BuildToggleSwitch(StackPanel panel, PlasticLocalization.Name text)
        {
            ToggleSwitch result = ControlBuilder.ToggleSwitches.CreateToggleSwitch();
            result.Content = PlasticLocalization.GetString(text);
            // All four switches share one handler, which rereads every switch, not only the
            // clicked one.
            mEventExceptionsCatcher.SetClickEvent(result, ToggleSwitch_Click);
            panel.Children.Add(result);
            return result;
        }

        void ToggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (mConfig == null)
                return;

            DisplayOptions options = mConfig.DisplayOptions;
            // IsChecked is nullable; comparing with true turns both null and false into false.
            options.DisplayOnlyRelevantChangesets = mRelevantChangesToggleSwitch.IsChecked == true;
            options.DisplayOnlyPendingToMergeBranches = mPendingToMergeToggleSwitch.IsChecked == true;
            options.ShowRelatedBranches = mRelatedBranchesToggleSwitch.IsChecked == true;

            // Compared before the option is overwritten; for example, a stored false with the
            // switch now on gives true, so the view fetches branches again.
            bool bHiddenChanged =
                options.ShowHiddenBranches != (mHiddenBranchesToggleSwitch.IsChecked == true);
            options.ShowHiddenBranches = mHiddenBranchesToggleSwitch.IsChecked == true;

            // Saved on every click, even when only a layout option changed.
            mConfig.Save(mWkInfo);

            mFilterableView.ApplyFilter(bHiddenChanged);
        }

        /// <summary>
        /// Null until SetWorkspaceUIConfiguration is called.
        /// </summary>
        WorkspaceUIConfiguration mConfig;

        readonly ToggleSwitch mRelevantChangesToggleSwitch;
        readonly ToggleSwitch mPendingToMergeToggleSwitch;
        readonly ToggleSwitch mRelatedBranchesToggleSwitch;
        readonly ToggleSwitch mHiddenBranchesToggleSwitch;
        readonly WorkspaceInfo mWkInfo;
        readonly FiltersPanel.IFilterableView mFilterableView;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
