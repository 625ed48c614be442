// Stands in for the UI framework's operations on a tree grid's rows by model node: find the row
// showing a node, expand or collapse it; the expand rule that opens every node.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;

using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public static class TreeOperations
    {
        public static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandAllFunction()
        {
            return (tree, node) => true;
        }

        public static int FindRowIndex(
            TreeDataGrid tree, IPlasticTreeNode node, IEqualityComparer<IPlasticTreeNode> comparer)
        {
            comparer = comparer ?? EqualityComparer<IPlasticTreeNode>.Default;

            for (int i = 0; i < tree.Rows.Count; i++)
            {
                if (comparer.Equals((IPlasticTreeNode)tree.Rows[i].Model, node))
                    return i;
            }

            return -1;
        }

        public static void Expand(
            TreeDataGrid tree, IPlasticTreeNode node, IEqualityComparer<IPlasticTreeNode> comparer)
        {
            SetExpanded(tree, node, comparer, true);
        }

        public static void Collapse(
            TreeDataGrid tree, IPlasticTreeNode node, IEqualityComparer<IPlasticTreeNode> comparer)
        {
            SetExpanded(tree, node, comparer, false);
        }

        // the model index of the first shown row that matches; an empty path when none does
        public static IndexPath FindModelIndex(
            TreeDataGrid tree, IPlasticTreeNode node, Func<IPlasticTreeNode, IPlasticTreeNode, bool> areEqual)
        {
            for (int i = 0; i < tree.Rows.Count; i++)
            {
                if (areEqual((IPlasticTreeNode)tree.Rows[i].Model, node))
                    return tree.Rows.RowIndexToModelIndex(i);
            }

            return default(IndexPath);
        }

        // An expanded row opens again, so it shows the items its node holds now.
        public static void Expand(TreeDataGrid tree, IndexPath modelIndex)
        {
            HierarchicalTreeDataGridSource<IPlasticTreeNode> source =
                tree.Source as HierarchicalTreeDataGridSource<IPlasticTreeNode>;

            if (source == null)
                return;

            source.Collapse(modelIndex);
            source.Expand(modelIndex);
        }

        static void SetExpanded(
            TreeDataGrid tree, IPlasticTreeNode node, IEqualityComparer<IPlasticTreeNode> comparer, bool bExpanded)
        {
            int index = FindRowIndex(tree, node, comparer);

            if (index < 0)
                return;

            HierarchicalRow<IPlasticTreeNode> row = tree.Rows[index] as HierarchicalRow<IPlasticTreeNode>;

            if (row != null && row.IsExpanded != bExpanded)
                row.IsExpanded = bExpanded;
        }
    }
}
