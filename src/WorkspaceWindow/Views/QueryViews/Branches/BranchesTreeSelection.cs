/*
 * Reads the current selection of a branches tree as repository specs or branch infos. The list
 * methods copy one field from each node returned by GetAllSelection. The single-item methods
 * return null when no row is selected, and otherwise the first element of that list.
 */
using System.Collections.Generic;

using AppUiFramework.DataGrid.Tree;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    internal class BranchesTreeSelection
    {
        internal static RepositorySpec GetSelectedRepository(PlasticTree<BranchTreeNode> branchesTree)
        {
            // Null when nothing is selected; otherwise the first entry of the list, so which
            // repository wins follows GetAllSelection's order.
            return (branchesTree.GetSelectedRowsCount() == 0) ?
                null : GetSelectedRepositories(branchesTree)[0];
        }

        internal static BranchInfo GetSelectedBranchInfo(PlasticTree<BranchTreeNode> branchesTree)
        {
            return (branchesTree.GetSelectedRowsCount() == 0) ?
                null : GetSelectedBranchInfos(branchesTree)[0];
        }

        internal static List<RepositorySpec> GetSelectedRepositories(
            PlasticTree<BranchTreeNode> branchesTree)
        {
            List<RepositorySpec> repositories = new List<RepositorySpec>();

            // One entry per selected node, so a repository shared by several selected branches
            // appears once per branch.
            foreach (BranchTreeNode node in branchesTree.GetAllSelection())
                repositories.Add(node.RepositorySpec);

            return repositories;
        }

        internal static List<BranchInfo> GetSelectedBranchInfos(PlasticTree<BranchTreeNode> branchesTree)
        {
            List<BranchInfo> brItems = new List<BranchInfo>();

            foreach (BranchTreeNode node in branchesTree.GetAllSelection())
                brItems.Add(node.BranchInfo);

            return brItems;
        }
    }
}
