// Stand-in for the GUI library's node of the branches tree: a branch with its repository, under its
// parent branch in tree mode.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public class BranchTreeNode : IPlasticTreeNode
    {
        public BranchTreeNode Parent { get; private set; }
        public BranchInfo BranchInfo { get; private set; }
        public RepositorySpec RepositorySpec { get; private set; }
        public List<BranchTreeNode> Children { get { return mChildren; } }

        public BranchTreeNode(BranchTreeNode parent, BranchInfo branchInfo, RepositorySpec repSpec)
        {
            Parent = parent;
            BranchInfo = branchInfo;
            RepositorySpec = repSpec;

            if (parent != null)
                parent.mChildren.Add(this);
        }

        public IPlasticTreeNode GetParent()
        {
            return Parent;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return mChildren.ConvertAll(c => (IPlasticTreeNode)c);
        }

        readonly List<BranchTreeNode> mChildren = new List<BranchTreeNode>();
    }
}
