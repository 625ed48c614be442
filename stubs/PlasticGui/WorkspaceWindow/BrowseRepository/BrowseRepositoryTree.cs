// Stands in for the GUI library's tree of a changeset's items in the repository browser, with the branch names it still has to load.
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public class BrowseRepositoryTree : IPlasticTree
    {
        public BrowseRepositoryTree(TreeContent treeContent)
        {
            mRoot = new BrowseRepositoryTreeNode(this, null, treeContent.Root, treeContent.RepSpec, string.Empty);
        }

        public BrowseRepositoryTreeNode GetRootNode()
        {
            return mRoot;
        }

        public List<IPlasticTreeNode> GetNodes()
        {
            return new List<IPlasticTreeNode> { mRoot };
        }

        /// <summary>
        /// The node's branch name is loaded later unless it is known already.
        /// </summary>
        public static void QueueBranchLoadIfNecessary(BrowseRepositoryTreeNode node)
        {
            string branchName;
            if (BranchInfoCache.TryGetBranchName(node.RepSpec, node.Node.RevInfo.BranchId, out branchName))
                return;

            lock (node.Tree.mPendingBranchLoads)
                node.Tree.mPendingBranchLoads.Add(node);
        }

        internal List<BrowseRepositoryTreeNode> TakePendingBranchLoads()
        {
            lock (mPendingBranchLoads)
            {
                List<BrowseRepositoryTreeNode> result = new List<BrowseRepositoryTreeNode>(mPendingBranchLoads);
                mPendingBranchLoads.Clear();
                return result;
            }
        }

        readonly BrowseRepositoryTreeNode mRoot;
        readonly List<BrowseRepositoryTreeNode> mPendingBranchLoads = new List<BrowseRepositoryTreeNode>();
    }

    public class BrowseRepositoryTreeNode : IPlasticTreeNode
    {
        public TreeNode Node { get; private set; }
        public RepositorySpec RepSpec { get; private set; }

        /// <summary>
        /// Empty for the root; "/dir/file" for the others.
        /// </summary>
        public string RelativePath { get; private set; }
        public BrowseRepositoryTree Tree { get; private set; }

        public List<BrowseRepositoryTreeNode> Children
        {
            get
            {
                if (mChildren != null)
                    return mChildren;

                mChildren = new List<BrowseRepositoryTreeNode>();
                foreach (TreeNode child in Node.Children)
                    mChildren.Add(new BrowseRepositoryTreeNode(
                        Tree, this, child, RepSpec, RelativePath + "/" + child.Name));

                mChildren.Sort(CompareDirectoriesFirst);
                return mChildren;
            }
        }

        internal BrowseRepositoryTreeNode(
            BrowseRepositoryTree tree,
            BrowseRepositoryTreeNode parent,
            TreeNode node,
            RepositorySpec repSpec,
            string relativePath)
        {
            Tree = tree;
            mParent = parent;
            Node = node;
            RepSpec = repSpec;
            RelativePath = relativePath;
        }

        public static bool IsRootNode(string relativePath)
        {
            return string.IsNullOrEmpty(relativePath);
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return new List<IPlasticTreeNode>(Children);
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        static int CompareDirectoriesFirst(BrowseRepositoryTreeNode x, BrowseRepositoryTreeNode y)
        {
            if (x.Node.IsDirectory() != y.Node.IsDirectory())
                return x.Node.IsDirectory() ? -1 : 1;

            return string.CompareOrdinal(x.Node.Name, y.Node.Name);
        }

        List<BrowseRepositoryTreeNode> mChildren;
        readonly BrowseRepositoryTreeNode mParent;
    }
}
