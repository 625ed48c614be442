/*
 * Checks the explorer (picker) dialogs for changesets, labels, branches, repositories and servers.
 * Each test opens a dialog through its async Ask method and lets its content load. It then selects
 * a row and clicks OK, and reads the value the task completes with through
 * DialogDriver.WaitResult. WaitForRows waits for tables that load in the background, and Describe
 * renders a branch tree node with its depth. CreateWorkspaceWithCheckin is the shared setup other
 * test classes also call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;

namespace PlasticAvalonia.Tests.QueryViews
{
    [Collection("Home")]
    public class ExplorerDialogsTests
    {
        [AvaloniaFact]
        public void ChangesetPickerListsTheQueryResultsAndReturnsTheSelectedOne()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                WorkspaceInfo wkInfo = CreateWorkspaceWithCheckin(driver, "first file");

                Task<ChangesetInfo> pick = ChangesetExplorerDialog.AskForChangesetAsync(
                    driver.Owner, wkInfo, new GuiHelpEvents());
                ChangesetExplorerDialog dialog = driver.GetDialog<ChangesetExplorerDialog>();
                DialogDriver.RunPendingWork();

                // Before any query there are two rows: changeset 0 and the checkin.
                Assert.Equal(2, dialog.Table.Rows.Count);

                dialog.QueryArea.QueryEntry.Text = "find changeset where comment = 'first file'";
                // Refresh runs the typed query, and only changeset 1 has the comment 'first file'.
                DialogDriver.Click(dialog.RefreshButton);

                Assert.Single(dialog.Table.Rows);
                // OK stays disabled while no row is selected.
                Assert.False(dialog.OkButton.IsEnabled);

                dialog.Table.RowSelection.Select(new IndexPath(0));
                DialogDriver.Click(dialog.OkButton);

                Assert.Equal(1, DialogDriver.WaitResult(pick).ChangesetId);
            }
        }

        [AvaloniaFact]
        public void LabelPickerReturnsTheSelectedLabelOfTheRepository()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                WorkspaceInfo wkInfo = CreateWorkspaceWithCheckin(driver, "release");
                RepositorySpec repSpec = StandInServer.Workspaces.GetRepositorySpec(wkInfo);
                StandInServer.Repository.CreateLabel(repSpec, "BL001", 1, "first baseline");

                Task<MarkerInfo> pick = LabelExplorerDialog.AskForLabelAsync(
                    driver.Owner, wkInfo, repSpec, new GuiHelpEvents());
                LabelExplorerDialog dialog = driver.GetDialog<LabelExplorerDialog>();
                DialogDriver.RunPendingWork();

                // Both lookups go through the dialog's logical descendants, and each must find
                // exactly one match.
                TreeDataGrid table = dialog.GetLogicalDescendants().OfType<TreeDataGrid>().Single();
                Button okButton = dialog.GetLogicalDescendants().OfType<Button>().Single(
                    b => b.Content as string == PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));

                // BL001 is the only label created.
                Assert.Single(table.Rows);

                table.RowSelection.Select(new IndexPath(0));
                DialogDriver.Click(okButton);

                Assert.Equal("BL001", DialogDriver.WaitResult(pick).Name);
            }
        }

        [AvaloniaFact]
        public void BranchPickerShowsChildBranchesUnderTheirParentInTreeModeAndReturnsThePickedOne()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                // Both branches are created from the changeset that /main points to.
                long root = Plastic.API.GetMainBranch(repSpec).Changeset;
                StandInServer.Repository.CreateBranch(repSpec, "/main/task", root, null);
                // /main/task/fix is named as a child of /main/task.
                StandInServer.Repository.CreateBranch(repSpec, "/main/task/fix", root, null);

                Task<BranchInfo> pick = BranchesExplorerDialog.AskForBranchAsync(
                    driver.Owner,
                    string.Format("find branch on repository '{0}'", repSpec.ToDisplayString()),
                    new GuiHelpEvents());
                BranchesExplorerDialog dialog = driver.GetDialog<BranchesExplorerDialog>();
                DialogDriver.RunPendingWork();

                // The first view mode shows the branches flat, in this order.
                Assert.Equal(
                    new[] { "/main", "/main/task", "/main/task/fix" },
                    dialog.Table.Rows.Select(r => Describe(r.Model)));

                // Segment 1 switches to the tree view. There Describe shows two spaces of indent
                // per ancestor.
                dialog.GetLogicalDescendants().OfType<BranchesViewModePanel>().Single()
                    .ViewModeButtonGroup.SelectedSegment = 1;

                Assert.Equal(
                    new[] { "/main", "  /main/task", "    /main/task/fix" },
                    dialog.Table.Rows.Select(r => Describe(r.Model)));

                // IndexPath(0, 0) is the first child of the first root: /main/task under /main.
                dialog.Table.RowSelection.Select(new IndexPath(0, 0));
                DialogDriver.Click(dialog.OkButton);

                Assert.Equal("/main/task", DialogDriver.WaitResult(pick).Name);
            }
        }

        [AvaloniaFact]
        public void RepositoryPickerListsTheRepositoriesOfThePickedServer()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // Configures the local server and user before the local repository is created.
                StandInServer.ClientConfiguration.Configure("local", "alice");
                driver.CreateRepository("code");
                StandInServer.Store.CreateServer("remote");
                StandInServer.Store.CreateRepository("remote", "docs");
                StandInServer.Store.CreateRepository("remote", "web");

                // Opens the dialog with "remote" as the server, whose two repositories should load
                // first.
                Task<RepositoryInfo> pick = RepositoryExplorerDialog.AskForRepositoryAsync(
                    null, driver.Owner, null, "remote");
                RepositoryExplorerDialog dialog = driver.GetDialog<RepositoryExplorerDialog>();
                // The repositories arrive in the background, so the test waits for the expected
                // row count.
                WaitForRows(dialog.RepositoriesTable, 2);

                Assert.Equal("remote", dialog.ServerComboBox.Text);
                Assert.Equal(
                    new[] { "docs", "web" },
                    dialog.RepositoriesTable.Rows.Select(r => ((RepositoryInfo)r.Model).Name).OrderBy(n => n));

                // Picks "local" by its index among the drop-down's menu items. FindIndex gives -1
                // if no header equals "local".
                dialog.ServerComboBox.SelectItem(
                    dialog.ServerComboBox.DropDown.Items.Cast<MenuItem>().ToList()
                        .FindIndex(i => (string)i.Header == "local"));
                WaitForRows(dialog.RepositoriesTable, 1);

                Assert.Equal("code", ((RepositoryInfo)dialog.RepositoriesTable.Rows[0].Model).Name);

                dialog.RepositoriesTable.RowSelection.Select(new IndexPath(0));
                DialogDriver.Click(dialog.OkButton);

                RepositoryInfo result = DialogDriver.WaitResult(pick);
                Assert.Equal("code", result.Name);
                // The result also records the server the repository came from.
                Assert.Equal("local", result.Server);
            }
        }

        [AvaloniaFact]
        public void ServerPickerReturnsTheSelectedServer()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                Task<string> pick = ServerExplorerDialog.AskForServer(
                    new List<string> { "local", " remote " }, driver.Owner);
                ServerExplorerDialog dialog = driver.GetDialog<ServerExplorerDialog>();

                Assert.Equal(
                    new[] { "local", "remote" },
                    dialog.Table.Rows.Select(r => (string)r.Model).OrderBy(s => s));

                // Row order is not fixed, so the test finds remote's row before selecting it.
                int remote = (string)dialog.Table.Rows[0].Model == "remote" ? 0 : 1;
                dialog.Table.RowSelection.Select(new IndexPath(remote));
                DialogDriver.Click(dialog.OkButton);

                Assert.Equal("remote", DialogDriver.WaitResult(pick));
            }
        }

        /// <summary>
        /// The servers and then the repositories load in the background, one after the other.
        /// </summary>
        static void WaitForRows(TreeDataGrid table, int count)
        {
            // Polls until the count matches or 10 seconds pass. On timeout it returns without
            // error and the following assertions fail.
            Stopwatch watch = Stopwatch.StartNew();
            while (table.Rows.Count != count && watch.ElapsedMilliseconds < 10000)
                DialogDriver.RunPendingWork();
        }

        /// <summary>
        /// Adds two spaces per ancestor. /main/task/fix sits under /main/task under /main, so it
        /// gets four.
        /// </summary>
        static string Describe(object node)
        {
            BranchTreeNode branchNode = (BranchTreeNode)node;
            string indent = string.Empty;

            for (BranchTreeNode parent = branchNode.Parent; parent != null; parent = parent.Parent)
                indent += "  ";

            return indent + branchNode.BranchInfo.Name;
        }

        /// <summary>
        /// Creates the repository 'code' and a workspace 'wk' under HOME, then checks in a.txt with
        /// the given comment. Other tests rely on that checkin being changeset 1. HOME must be set,
        /// since Path.Combine throws on null.
        /// </summary>
        internal static WorkspaceInfo CreateWorkspaceWithCheckin(DialogDriver driver, string comment)
        {
            RepositorySpec repSpec = driver.CreateRepository("code");
            string path = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "wk");
            Directory.CreateDirectory(path);

            WorkspaceInfo wkInfo = StandInServer.Workspaces.Create("wk", path, repSpec);

            string file = Path.Combine(path, "a.txt");
            File.WriteAllText(file, "a");
            StandInServer.Workspaces.Add(wkInfo, new List<string> { file });
            StandInServer.Workspaces.Checkin(wkInfo, new List<string> { file }, comment);

            return wkInfo;
        }
    }
}
