// Stand-in for the GUI library's tree models shown in tree grids: the top nodes, and each node's
// children.
using System.Collections.Generic;

namespace PlasticGui
{
    public interface IPlasticTreeNode
    {
        List<IPlasticTreeNode> GetChildren();
        IPlasticTreeNode GetParent();

        /// <summary>
        /// What identifies the node across refills; the node itself unless it says otherwise.
        /// </summary>
        object GetKey()
        {
            return this;
        }
    }

    public interface IPlasticTree
    {
        List<IPlasticTreeNode> GetNodes();

        int GetNodesCount()
        {
            return GetNodes().Count;
        }
    }
}
