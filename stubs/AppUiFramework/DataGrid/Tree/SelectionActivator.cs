// Stands in for the UI framework's check box handling of a checkable tree: toggling the activated
// rows, checking or clearing all from the header box, and keeping the shown boxes in step.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

using Codice.LogWrapper;
using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public class SelectionActivator
    {
        public SelectionActivator(
            TreeDataGrid tree,
            CheckBox checkAllCheckBox,
            Func<IPlasticTreeNode, string> getNodeName)
        {
            mTree = tree;
            mCheckAllCheckBox = checkAllCheckBox;
            mGetNodeName = getNodeName;
        }

        /// <summary>
        /// Toggles the node; when it is one of the selected rows, every selected row follows it.
        /// </summary>
        public void OnSelectionActivated(IPlasticTreeNode node)
        {
            bool isChecked = CheckableItems.GetIsCheckedValue(node) != true;

            List<IPlasticTreeNode> nodes = mTree.GetSelectedNodesOfType<IPlasticTreeNode>();
            if (!nodes.Contains(node))
                nodes = new List<IPlasticTreeNode> { node };

            mLog.DebugFormat("{0} {1} node(s) from {2}",
                isChecked ? "Checking" : "Unchecking", nodes.Count, mGetNodeName(node));

            SetCheckBoxStates(nodes, isChecked);
        }

        public void SetCheckBoxStates(IEnumerable<IPlasticTreeNode> nodes, bool isChecked)
        {
            foreach (IPlasticTreeNode node in nodes)
                SetCheckedState(node, isChecked);

            RefreshRealizedCheckBoxes();
        }

        /// <summary>
        /// The header box checks everything unless everything is checked already.
        /// </summary>
        public void OnCheckUncheckAllStateChanged()
        {
            List<IPlasticTreeNode> roots = GetRoots();

            SetCheckBoxStates(roots, GetAggregatedState(roots) != true);
        }

        public void UpdateCheckUncheckAllState()
        {
            mCheckAllCheckBox.IsChecked = GetAggregatedState(GetRoots());
        }

        void RefreshRealizedCheckBoxes()
        {
            foreach (CheckBox checkBox in mTree.GetVisualDescendants().OfType<CheckBox>())
            {
                TreeDataGridRow row = checkBox.FindAncestorOfType<TreeDataGridRow>();
                if (row == null)
                    continue;

                IPlasticTreeNode node =
                    DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(mTree, row.RowIndex);

                if (node != null)
                    checkBox.IsChecked = CheckableItems.GetIsCheckedValue(node);
            }

            UpdateCheckUncheckAllState();
        }

        List<IPlasticTreeNode> GetRoots()
        {
            HierarchicalTreeDataGridSource<IPlasticTreeNode> source =
                mTree.Source as HierarchicalTreeDataGridSource<IPlasticTreeNode>;

            if (source == null)
                return new List<IPlasticTreeNode>();

            return source.Items.ToList();
        }

        static void SetCheckedState(IPlasticTreeNode node, bool isChecked)
        {
            ICheckablePlasticTreeNode checkable = node as ICheckablePlasticTreeNode;
            if (checkable != null)
            {
                checkable.UpdateCheckedState(isChecked);
                return;
            }

            foreach (IPlasticTreeNode child in node.GetChildren() ?? new List<IPlasticTreeNode>())
                SetCheckedState(child, isChecked);
        }

        static bool? GetAggregatedState(List<IPlasticTreeNode> nodes)
        {
            if (nodes.Count == 0)
                return false;

            bool? result = CheckableItems.GetIsCheckedValue(nodes[0]);
            foreach (IPlasticTreeNode node in nodes)
            {
                if (CheckableItems.GetIsCheckedValue(node) != result)
                    return null;
            }
            return result;
        }

        readonly TreeDataGrid mTree;
        readonly CheckBox mCheckAllCheckBox;
        readonly Func<IPlasticTreeNode, string> mGetNodeName;

        static readonly ILog mLog = LogManager.GetLogger("SelectionActivator");
    }
}
