/*
 * Drives a FiltersPanel with no view around it. The FilterableView below plays the branch
 * explorer: it records each ApplyFilter's refresh flag and recomputes the layout from the display
 * options it shares with the panel. The test toggles the pending-to-merge and hidden-branch
 * switches and picks a branch. It then checks the calls, the branch rows and the settings saved
 * for the workspace. The panel is given the configuration and loads it before any click.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Xunit;

using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using FilterableViewType = PlasticGui.WorkspaceWindow.Filters.FilterableViewType;

using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class FiltersTests
    {
        [AvaloniaFact]
        public void FilterChoicesAreKeptAndLaidOutHiddenBranchesFetchedAgain()
        {
            using (TempHome home = new TempHome())
            {
                BranchExplorerRepository repository = new BranchExplorerRepository(home);
                WorkspaceUIConfiguration config = WorkspaceUIConfiguration.Get(repository.WkInfo);
                FilterableView view = new FilterableView(repository, config);

                FiltersPanel panel = new FiltersPanel(
                    repository.WkInfo, repository.RepSpec, FilterableViewType.BranchExplorer, view);
                panel.SetWorkspaceUIConfiguration(config);
                panel.LoadConfiguration();

                Click(panel.OtherFilterButtonPanel.FilterPopup.PendingToMergeToggleSwitch);

                // /main/task is merged and /main/fix is empty: only the workspace's branch is left
                Assert.Equal(new[] { false }, view.Applied);
                Assert.Equal(new[] { "/main" }, view.Rows);
                // A fresh read of the configuration shows the choice was saved.
                Assert.True(WorkspaceUIConfiguration.Get(repository.WkInfo)
                    .DisplayOptions.DisplayOnlyPendingToMergeBranches);

                Click(panel.OtherFilterButtonPanel.FilterPopup.HiddenBranchesToggleSwitch);
                // The hidden-branches switch applies with a refresh.
                Assert.Equal(new[] { false, true }, view.Applied);

                // picking a branch shows it alone
                Click(panel.OtherFilterButtonPanel.FilterPopup.PendingToMergeToggleSwitch);
                BranchInfo main = Plastic.API.GetBranchInfo(repository.RepSpec, "/main");
                BranchInfo task = Plastic.API.GetBranchInfo(repository.RepSpec, "/main/task");
                // Gives the branch popup /main and /main/task to list.
                panel.SetData(new List<UserFilterModel>(), null,
                    BranchFilterModel.ToModel(new List<BranchInfo> { main, task }, main),
                    BranchFilterModel.ToModel(main), null);

                ListBox branches = panel.BranchFilterButtonPanel.FilterPopup.ListBox;
                branches.SelectedItem = branches.Items.Cast<ListBoxItem>()
                    .Single(item => (string)item.Content == "/main/task");

                // Only the picked branch is laid out, and its name is saved as the branch filter.
                Assert.Equal(new[] { "/main/task" }, view.Rows);
                Assert.Equal("/main/task", WorkspaceUIConfiguration.Get(repository.WkInfo)
                    .DisplayOptions.BranchFilter.FilterName);
            }
        }

        /// <summary>
        /// Raising the click event doesn't toggle the switch, so IsChecked is flipped first for the
        /// handlers to read.
        /// </summary>
        static void Click(ToggleSwitch toggleSwitch)
        {
            toggleSwitch.IsChecked = !toggleSwitch.IsChecked;
            toggleSwitch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        class FilterableView : FiltersPanel.IFilterableView
        {
            /// <summary>
            /// One entry per ApplyFilter call, holding its refresh flag.
            /// </summary>
            internal List<bool> Applied = new List<bool>();
            /// <summary>
            /// Null until the first ApplyFilter; after that, the branch captions ordered by row.
            /// </summary>
            internal List<string> Rows;

            internal FilterableView(BranchExplorerRepository repository, WorkspaceUIConfiguration config)
            {
                mRepository = repository;
                mConfig = config;
            }

            void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
            {
                Applied.Add(bRefreshView);

                BrExTree tree;
                // mConfig is the object the panel was given, so the panel's changes reach this
                // layout.
                BrExLayout layout = Plastic.API.GetBranchExplorerLayout(
                    mRepository.WkInfo, mRepository.RepSpec, null, mConfig.DisplayOptions,
                    WorkingObjectInfo.Calculate(mRepository.WkInfo), out tree);
                Rows = layout.BranchDraws.OrderBy(b => b.Row).Select(b => b.Caption).ToList();
            }

            /// <summary>
            /// Always accepts a date filter change; no test here sets one.
            /// </summary>
            bool FiltersPanel.IFilterableView.ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
            {
                return true;
            }

            readonly BranchExplorerRepository mRepository;
            readonly WorkspaceUIConfiguration mConfig;
        }
    }
}
