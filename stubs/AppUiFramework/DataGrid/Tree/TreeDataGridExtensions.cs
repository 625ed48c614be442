// Stands in for the UI framework's tree grid helpers: the selected nodes of a kind, the first shown node that matches, and clearing a selection a click falls outside of.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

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

        public static bool IsExpanded(this TreeDataGrid tree, IPlasticTreeNode node)
        {
            int index = TreeOperations.FindRowIndex(tree, node, null);

            Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode> row = index < 0 ? null :
                tree.Rows[index] as Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode>;

            return row != null && row.IsExpanded;
        }

        public static void Expand(this TreeDataGrid tree, IPlasticTreeNode node)
        {
            TreeOperations.Expand(tree, node, null);
        }

        public static void Collapse(this TreeDataGrid tree, IPlasticTreeNode node)
        {
            TreeOperations.Collapse(tree, node, null);
        }

        // the control with the keyboard focus in the control's window
        public static IInputElement GetFocusedElement(this Visual visual)
        {
            TopLevel topLevel = TopLevel.GetTopLevel(visual);
            return topLevel == null || topLevel.FocusManager == null ? null : topLevel.FocusManager.GetFocusedElement();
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
