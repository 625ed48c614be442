// Stands in for the UI framework's tree grid helpers: the selected nodes of a kind, the first shown node that matches, and clearing a selection a click falls outside of.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public static class TreeDataGridExtensions
    {
        public static List<T> GetSelectedNodesOfType<T>(this TreeDataGrid tree)
        {
            if (tree.RowSelection == null)
                return new List<T>();

            return tree.RowSelection.SelectedItems.OfType<T>().ToList();
        }

        public static List<T> GetSelectedNodes<T>(this TreeDataGrid tree)
        {
            return GetSelectedNodesOfType<T>(tree);
        }

        /// <summary>
        /// null when no shown row matches.
        /// </summary>
        public static IPlasticTreeNode GetFirstItemThatMatches(
            this TreeDataGrid tree, Func<IPlasticTreeNode, bool> match)
        {
            if (tree.Rows == null)
                return null;

            for (int i = 0; i < tree.Rows.Count; i++)
            {
                IPlasticTreeNode node = tree.Rows[i].Model as IPlasticTreeNode;
                if (node != null && match(node))
                    return node;
            }
            return null;
        }

        public static void ClearSelectionIfSenderOutside(this TreeDataGrid tree, IPlasticTreeNode node)
        {
            if (tree.RowSelection == null || tree.RowSelection.SelectedItems.Contains(node))
                return;

            tree.RowSelection.Clear();
        }
    }
}
