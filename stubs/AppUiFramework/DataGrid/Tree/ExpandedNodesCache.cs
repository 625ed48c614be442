// Stands in for the UI framework's memory of which tree nodes the user expanded, so that a
// refilled tree opens the same nodes again.
using System.Collections.Generic;

using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public class ExpandedNodesCache
    {
        public ExpandedNodesCache()
            : this(new KeyComparer())
        {
        }

        public ExpandedNodesCache(IEqualityComparer<IPlasticTreeNode> comparer)
        {
            mExpandedNodes = new HashSet<IPlasticTreeNode>(comparer);
            mCollapsedNodes = new HashSet<IPlasticTreeNode>(comparer);
        }

        public void ExpandNode(IPlasticTreeNode node)
        {
            mExpandedNodes.Add(node);
            mCollapsedNodes.Remove(node);
        }

        public void CollapseNode(IPlasticTreeNode node)
        {
            mExpandedNodes.Remove(node);
            mCollapsedNodes.Add(node);
        }

        /// <summary>
        /// Only what the user collapsed; a node never shown is neither expanded nor collapsed.
        /// </summary>
        public bool IsCollapsed(IPlasticTreeNode node)
        {
            return mCollapsedNodes.Contains(node);
        }

        public bool IsExpanded(IPlasticTreeNode node)
        {
            return mExpandedNodes.Contains(node);
        }

        class KeyComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                if (x == null || y == null)
                    return x == y;

                return Equals(x.GetKey(), y.GetKey());
            }

            public int GetHashCode(IPlasticTreeNode obj)
            {
                return obj.GetKey().GetHashCode();
            }
        }

        readonly HashSet<IPlasticTreeNode> mExpandedNodes;
        readonly HashSet<IPlasticTreeNode> mCollapsedNodes;
    }
}
