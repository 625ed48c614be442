// Stand-in for the GUI library's dependencies between pending changes: a selected change and the
// unselected changes it needs (shown as a tree, one branch per selected change), and how a change
// reads in such lists.
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class ChangeDependencies
    {
        public ChangeInfo Change { get; private set; }
        public List<ChangeInfo> Dependencies { get; private set; }

        public ChangeDependencies(ChangeInfo change, List<ChangeInfo> dependencies)
        {
            Change = change;
            Dependencies = dependencies;
        }
    }

    public class DependencyNode : IPlasticTreeNode
    {
        public ChangeInfo ChangeInfo { get; private set; }

        public DependencyNode(ChangeInfo changeInfo)
        {
            ChangeInfo = changeInfo;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return mChildren;
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        internal void Add(DependencyNode child)
        {
            child.mParent = this;
            mChildren.Add(child);
        }

        DependencyNode mParent;

        readonly List<IPlasticTreeNode> mChildren = new List<IPlasticTreeNode>();
    }

    public class DependencyTree : IPlasticTree
    {
        public static DependencyTree Build(IList<ChangeDependencies> dependencies)
        {
            DependencyTree result = new DependencyTree();

            foreach (ChangeDependencies changeDependencies in dependencies)
            {
                DependencyNode node = new DependencyNode(changeDependencies.Change);

                foreach (ChangeInfo dependency in changeDependencies.Dependencies)
                    node.Add(new DependencyNode(dependency));

                result.mNodes.Add(node);
            }

            return result;
        }

        public List<IPlasticTreeNode> GetNodes()
        {
            return mNodes;
        }

        readonly List<IPlasticTreeNode> mNodes = new List<IPlasticTreeNode>();
    }

    public static class ChangeInfoView
    {
        // The workspace-relative path; a move reads "old path -> new path".
        public static string GetPathDescription(string wkPath, ChangeInfo changeInfo)
        {
            string path = WorkspacePath.GetWorkspaceRelativePath(wkPath, changeInfo.Path);

            if (string.IsNullOrEmpty(changeInfo.OldPath))
                return path;

            return string.Format("{0} -> {1}",
                WorkspacePath.GetWorkspaceRelativePath(wkPath, changeInfo.OldPath), path);
        }
    }
}
