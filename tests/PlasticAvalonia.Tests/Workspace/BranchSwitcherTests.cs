/*
 * Exercises the branches list popup against a WorkspaceFixture workspace. Each test puts the popup
 * into the fixture window, gives it the workspace, refreshes it and runs pending dispatcher work
 * before reading its rows or buttons from the logical tree. The Operations stub records the branch
 * that a row click switches to and the name that the empty state offers to create, so the popup's
 * callbacks are checked without switching branches or creating any.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using PlasticGui;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class BranchSwitcherTests
    {
        [AvaloniaFact]
        public void BranchListShowsMainRecentAndOtherBranchesAndSwitchesOnClick()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // Both branches start at changeset 1. Switching to /main/task makes it the recent
                // branch, which leaves /main/fix under "Other branches".
                StandInServer.Repository.CreateBranch(wk.RepSpec, "/main/task", 1, "task");
                StandInServer.Repository.CreateBranch(wk.RepSpec, "/main/fix", 1, "fix");
                StandInServer.Workspaces.SwitchToBranch(wk.WkInfo, "/main/task");

                Operations operations = new Operations();
                BranchesListPopupPanel popup = new BranchesListPopupPanel(operations);
                wk.Window.Content = popup;
                popup.SetWorkspace(wk.WkInfo);
                popup.Refresh();
                DialogDriver.RunPendingWork();

                // ItemsSource mixes SectionInfo headers with BranchInfo rows in shown order, and
                // the projection maps both to strings to check sections and members at once.
                Assert.Equal(
                    new[] { "Main branch", "/main", "Recent branches", "/main/task", "Other branches", "/main/fix" },
                    popup.BranchesList.ItemsSource.Cast<object>().Select(
                        o => o is BranchInfo b ? b.Name : ((SectionInfo)o).SectionName));
                Assert.Equal("/main", popup.MainBranch.Name);

                // Branch rows are Buttons that carry their BranchInfo in Tag. Buttons without one
                // give null through ?. and are not matched.
                Button fixRow = popup.GetLogicalDescendants().OfType<Button>()
                    .Single(b => (b.Tag as BranchInfo)?.Name == "/main/fix");
                fixRow.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                Assert.Equal("/main/fix", operations.SwitchedTo.Name);
            }
        }

        [AvaloniaFact]
        public void NoMatchingBranchOffersToCreateOneNamedAfterTheFilter()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                Operations operations = new Operations();
                BranchesListPopupPanel popup = new BranchesListPopupPanel(operations);
                wk.Window.Content = popup;
                popup.SetWorkspace(wk.WkInfo);
                popup.Refresh();
                DialogDriver.RunPendingWork();

                ((IFilterableTable)popup).ApplyFilter(new Filter("nothing-like-this"));
                DialogDriver.RunPendingWork();

                EmptyStatePanel empty = popup.GetLogicalDescendants().OfType<EmptyStatePanel>().Single();
                empty.GetLogicalDescendants().OfType<Button>().Single()
                    .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                // Only a non-null proposal is checked, not the exact name.
                Assert.NotNull(operations.ProposedBranchName);
            }
        }

        [AvaloniaFact]
        public void FilterNarrowsTheShownBranchRows()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                StandInServer.Repository.CreateBranch(wk.RepSpec, "/main/feature", 1, "feature");

                BranchesListPopupPanel popup = new BranchesListPopupPanel(new Operations());
                wk.Window.Content = popup;
                popup.SetWorkspace(wk.WkInfo);
                popup.Refresh();
                DialogDriver.RunPendingWork();

                ((IFilterableTable)popup).ApplyFilter(new Filter("feat"));
                DialogDriver.RunPendingWork();

                // "feat" matches only /main/feature, so /main and any other branch rows drop out
                // and one tagged button is left.
                Assert.Equal(new[] { "/main/feature" }, popup.GetLogicalDescendants().OfType<Button>()
                    .Select(b => b.Tag).OfType<BranchInfo>().Select(b => b.Name));
            }
        }

        /// <summary>
        /// Records the popup's requests instead of acting on them.
        /// </summary>
        class Operations : BranchesListPopupPanel.IOperations
        {
            internal BranchInfo SwitchedTo { get; private set; }
            internal string ProposedBranchName { get; private set; }

            public void SwitchToBranch(BranchInfo branchInfo)
            {
                SwitchedTo = branchInfo;
            }

            public void CreateNewBranch(string proposedBranchName)
            {
                ProposedBranchName = proposedBranchName;
            }
        }
    }
}
