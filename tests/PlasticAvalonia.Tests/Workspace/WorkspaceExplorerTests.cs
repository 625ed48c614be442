/*
 * Builds the workspace explorer tree from the same definitions the items view uses and fills it
 * from a workspace holding a changed file, a private file in a new folder, and a lock. It then
 * checks the rendered cell texts. Rows come from an ExpandedTree that loads in the background. The
 * test pumps the UI until the tree's redraw callback fires, then renders cells for named columns
 * through the cell render function.
 */
using System;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Headless.XUnit;
using Xunit;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Items;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class WorkspaceExplorerTests
    {
        /// <summary>
        /// The explorer's tree as ItemsView builds and fills it.
        /// </summary>
        [AvaloniaFact]
        public void TheTreeShowsStatusRevisionBranchAndLocks()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "changed\n");
                Directory.CreateDirectory(wk.GetPath("src"));
                wk.WriteFile("src/new.c", "int x;\n");
                StandInServer.Store.Update(wk.RepSpec, data =>
                {
                    // A lock on /a.txt owned by bob gives the status column something to show
                    // besides the change.
                    data.Locks.Add(new StandInServer.LockData { Path = "/a.txt", Owner = "bob", Date = DateTime.UtcNow });
                    return 0;
                });

                // One lock cache is shared by the renderer, search, comparers and expanded tree so
                // they all agree; it is filled before the rows are filled.
                LockStatusCache lockStatusCache = new LockStatusCache();
                int redraws = 0;
                PlasticTree<ExpandedTreeNode> itemsTree = new PlasticTree<ExpandedTreeNode>(
                    ItemsTreeDefinition.BuildColumns(),
                    ItemsTreeDefinition.BuildCellRenderFunction(wk.WkInfo, lockStatusCache),
                    ItemsTreeDefinition.BuildSearchValueFunction(wk.WkInfo, lockStatusCache),
                    ItemsTreeDefinition.BuildExpandRootFunction(new ExpandedPathsCache()),
                    null,
                    null,
                    new ItemsTreeDefinition.EqualityComparer(),
                    ItemsTreeDefinition.BuildColumnComparers(wk.WkInfo, lockStatusCache),
                    SelectionType.Multiple,
                    string.Empty,
                    true,
                    "ItemsTree",
                    new Thickness(0, 1, 0, 0),
                    null,
                    null);
                // The redraw callback counts finished loads and serves as the signal that the rows
                // are ready.
                ExpandedTree expandedTree = new ExpandedTree(wk.WkInfo, lockStatusCache, () => redraws++);

                expandedTree.Reload();
                // Queuing each root child's load also brings in the contents of src.
                foreach (ExpandedTreeNode child in expandedTree.GetRootNode().GetChildren())
                    expandedTree.QueueBranchLoadIfNecessary(child);
                lockStatusCache.FillCache(wk.WkInfo);
                itemsTree.FillItemsAndSelectRows(expandedTree, null, null);
                // Capped at 25 rounds so a load that never redraws fails at the assertions instead
                // of hanging.
                for (int i = 0; i < 25 && redraws == 0; i++)
                    DialogDriver.RunPendingWork();

                // Turns a column name into its localized header through Enum.Parse on
                // PlasticLocalization.Name (which throws for an unknown name), then renders that
                // cell.
                Func<string, IPlasticTreeNode, string> text = (column, node) =>
                    ItemsTreeDefinition.BuildCellRenderFunction(wk.WkInfo, lockStatusCache)(
                        PlasticLocalization.GetString((PlasticLocalization.Name)Enum.Parse(
                            typeof(PlasticLocalization.Name), column)), node).Text;

                ExpandedTreeNode[] rows = itemsTree.Tree.Rows.Select(r => r.Model).Cast<ExpandedTreeNode>().ToArray();
                // Root wk comes first, then the folder src ahead of the file a.txt.
                Assert.Equal(new[] { "wk", "src", "a.txt" }, rows.Select(r => text("ItemColumn", r)));

                ExpandedTreeNode file = rows[2];
                // The changed file's status shows the lock rather than the change.
                Assert.Equal("Locked by bob", text("StatusColumn", file));
                Assert.Equal("cs:1", text("RevisionColumn", file));
                Assert.Equal("/main", text("BranchColumn", file));
                // "changed\n" is 7 letters plus a newline, giving 8 bytes.
                Assert.Equal("8 bytes", text("SizeColumn", file));
                // The new folder src isn't added, so it shows as Private.
                Assert.Equal("Private", text("StatusColumn", rows[1]));
            }
        }
    }
}
