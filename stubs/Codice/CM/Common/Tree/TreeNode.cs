// Stands in for the client library's node of a changeset's tree: an item's name, the revision it has there and the items in it.
using System.Collections.Generic;

namespace Codice.CM.Common.Tree
{
    public class TreeNode
    {
        public string Name { get; private set; }
        public RevisionInfo RevInfo { get; private set; }
        public List<TreeNode> Children { get; private set; }

        public TreeNode(string name, RevisionInfo revInfo)
        {
            Name = name;
            RevInfo = revInfo;
            Children = new List<TreeNode>();
        }

        public bool IsDirectory()
        {
            return RevInfo.Type == EnumRevisionType.enDirectory;
        }
    }
}
