// Stands in for the GUI library's checkable tree nodes: a node's own check state, and a parent's
// state from its children (checked, unchecked, or null when mixed).
using System.Collections.Generic;

namespace PlasticGui
{
    public interface ICheckablePlasticTreeNode : IPlasticTreeNode
    {
        bool IsChecked();
        void UpdateCheckedState(bool isChecked);
    }

    public static class CheckableItems
    {
        public static bool? GetIsCheckedValue(IPlasticTreeNode node)
        {
            ICheckablePlasticTreeNode checkable = node as ICheckablePlasticTreeNode;
            if (checkable != null)
                return checkable.IsChecked();

            List<IPlasticTreeNode> children = node.GetChildren();
            if (children == null || children.Count == 0)
                return false;

            bool? result = null;
            for (int i = 0; i < children.Count; i++)
            {
                bool? childValue = GetIsCheckedValue(children[i]);
                if (childValue == null || (i > 0 && childValue != result))
                    return null;
                result = childValue;
            }
            return result;
        }
    }
}
