/*
 * Reads the repository browser tree's selection in several forms and selects an item by its path.
 * All getters go through GetSelectedNodes. FindAndSelectPath first walks the node model by name,
 * then expands the walked folders in the grid so that the target's row exists before it is
 * selected.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

using AppUiFramework.DataGrid.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BrowseRepository;

namespace PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository
{
    /// <summary>
    /// The selected items of the repository browser's tree, and the selection of an item by its
    /// repository path.
    /// </summary>
    internal static class BrowseRepositoryViewTreeSelection
    {
        internal static List<BrowseRepositoryTreeNode> GetSelectedNodes(
            PlasticTree<BrowseRepositoryTreeNode> tree)
        {
            return tree.GetSelectedNodes();
        }

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        internal static BrowseRepositoryTreeNode GetSelectedNode(
            PlasticTree<BrowseRepositoryTreeNode> tree)
        {
            return GetSelectedNodes(tree).FirstOrDefault();
        }

        internal static List<RepositorySpec> GetSelectedRepositorySpecs(
            PlasticTree<BrowseRepositoryTreeNode> tree)
        {
            return GetSelectedNodes(tree).Select(node => node.RepSpec).ToList();
        }

        internal static List<TreeNode> GetSelectedTreeNodes(
            PlasticTree<BrowseRepositoryTreeNode> tree)
        {
            return GetSelectedNodes(tree).Select(node => node.Node).ToList();
        }

        /// <summary>
        /// Expands the folders on the way to the item ("/dir/file") and selects it; false when
        /// the changeset has no such item.
        /// </summary>
        internal static bool FindAndSelectPath(
            string path, TreeDataGrid tree, BrowseRepositoryTreeNode rootNode)
        {
            List<BrowseRepositoryTreeNode> nodes = new List<BrowseRepositoryTreeNode> { rootNode };
            BrowseRepositoryTreeNode current = rootNode;

            // Empty segments are dropped, so "/dir/file" and "dir//file" both give dir then file,
            // and "/" leaves current at the root. Names must match exactly, case included, and the
            // first child with the name wins.
            foreach (string name in path.Split('/').Where(level => level.Length > 0))
            {
                current = current.Children.FirstOrDefault(child => child.Node.Name == name);

                if (current == null)
                    return false;

                nodes.Add(current);
            }

            BrowseRepositoryTreeDefinition.EqualityComparer comparer =
                new BrowseRepositoryTreeDefinition.EqualityComparer();

            // Every node but the last, which is the item itself, is expanded; a list holding only
            // the root expands nothing.
            for (int i = 0; i < nodes.Count - 1; i++)
                TreeOperations.Expand(tree, nodes[i], comparer);

            // Negative when the node has no row in the grid.
            int rowIndex = TreeOperations.FindRowIndex(tree, current, comparer);

            if (rowIndex < 0)
                return false;

            // Clearing first leaves the found row as the only selection.
            tree.RowSelection.Clear();
            tree.RowSelection.Select(tree.Rows.RowIndexToModelIndex(rowIndex));
            // RowsPresenter can be null; then the row is selected but not scrolled into view.
            tree.RowsPresenter?.BringIntoView(rowIndex, null);
            return true;
        }
    }
}
