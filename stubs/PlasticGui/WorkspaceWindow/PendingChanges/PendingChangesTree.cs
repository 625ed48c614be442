// Stands in for the GUI library's tree of a workspace's pending changes: optionally grouped in
// changelists, in categories (changed, added, deleted, moved, private) and in a tree of folders,
// each change checkable through the view's checked-state manager.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangeInfo : ICheckablePlasticTreeNode
    {
        public ChangeInfo ChangeInfo { get; private set; }

        public PendingChangeInfo(
            ChangeInfo changeInfo,
            IPlasticTreeNode parent,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            ChangeInfo = changeInfo;
            mParent = parent;
            mCheckedStateManager = checkedStateManager;
        }

        public bool IsChecked()
        {
            return mCheckedStateManager.IsChecked(ChangeInfo);
        }

        public void UpdateCheckedState(bool isChecked)
        {
            mCheckedStateManager.Update(ChangeInfo, isChecked);
        }

        public object GetKey()
        {
            return ChangeInfo.Path;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return new List<IPlasticTreeNode>();
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        readonly IPlasticTreeNode mParent;
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;
    }

    public class PendingChangeCategory : IPlasticTreeNode
    {
        public enum Type
        {
            Changed,
            Added,
            Deleted,
            Moved,
            Private
        }

        public Type CategoryType { get; private set; }

        public PendingChangeCategory(Type type, IPlasticTreeNode parent)
        {
            CategoryType = type;
            mParent = parent;
        }

        public static Type GetCategoryType(ChangeInfo change)
        {
            if ((change.ChangeTypes & ChangeTypes.Moved) != 0)
                return Type.Moved;
            if ((change.ChangeTypes & ChangeTypes.Deleted) != 0)
                return Type.Deleted;
            if ((change.ChangeTypes & ChangeTypes.Added) != 0)
                return Type.Added;
            if (!change.IsControlled())
                return Type.Private;
            return Type.Changed;
        }

        public object GetKey()
        {
            return (mParent == null ? string.Empty : mParent.GetKey() + "/") + CategoryType;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return Children;
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        public readonly List<PendingChangeInfo> Changes = new List<PendingChangeInfo>();
        // the changes, or their folders in the tree of folders
        public readonly List<IPlasticTreeNode> Children = new List<IPlasticTreeNode>();

        readonly IPlasticTreeNode mParent;
    }

    // A folder of the workspace in the tree of folders: its changed items and subfolders.
    public class PendingChangeFolder : IPlasticTreeNode
    {
        public string Name { get; private set; }

        public PendingChangeFolder(string name, IPlasticTreeNode parent)
        {
            Name = name;
            mParent = parent;
        }

        public object GetKey()
        {
            return (mParent == null ? string.Empty : mParent.GetKey() + "/") + "folder:" + Name;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return Children;
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        public readonly List<IPlasticTreeNode> Children = new List<IPlasticTreeNode>();

        readonly IPlasticTreeNode mParent;
    }

    public class ChangelistNode : IPlasticTreeNode
    {
        public ChangeListInfo ChangelistInfo { get; private set; }

        public ChangelistNode(ChangeListInfo changelistInfo)
        {
            ChangelistInfo = changelistInfo;
        }

        public object GetKey()
        {
            return "changelist:" + ChangelistInfo.Name;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return Children;
        }

        public IPlasticTreeNode GetParent()
        {
            return null;
        }

        public readonly List<IPlasticTreeNode> Children = new List<IPlasticTreeNode>();
    }

    public class PendingChangesTree : IPlasticTree
    {
        internal PendingChangesTree(List<IPlasticTreeNode> nodes, List<ChangeInfo> changes)
        {
            mNodes = nodes;
            mChanges = changes;
        }

        public List<IPlasticTreeNode> GetNodes()
        {
            return mNodes;
        }

        public int GetChangesCount()
        {
            return mChanges.Count;
        }

        public bool HasPendingChanges()
        {
            return mChanges.Count > 0;
        }

        public List<ChangeInfo> GetAllChanges()
        {
            return new List<ChangeInfo>(mChanges);
        }

        /// <summary>
        /// The other change listed for the same path as a moved one (null when there is none).
        /// </summary>
        public ChangeInfo GetChangedForMoved(ChangeInfo sourceChange)
        {
            if (sourceChange == null || (sourceChange.ChangeTypes & ChangeTypes.Moved) == 0)
                return null;

            return mChanges.Find(c => c != sourceChange && c.Path == sourceChange.Path);
        }

        /// <summary>
        /// The checked changes, only from the given changelists when some are given.
        /// </summary>
        public void GetCheckedChanges(
            List<ChangelistNode> selectedChangelists,
            bool bExcludePrivates,
            out List<ChangeInfo> changes,
            out List<ChangeInfo> dependenciesCandidates)
        {
            IEnumerable<IPlasticTreeNode> roots = selectedChangelists != null &&
                selectedChangelists.Count > 0 ? selectedChangelists : mNodes;

            changes = new List<ChangeInfo>();
            foreach (PendingChangeInfo node in GetLeaves(roots))
            {
                if (!node.IsChecked())
                    continue;

                if (bExcludePrivates && !node.ChangeInfo.IsControlled())
                    continue;

                changes.Add(node.ChangeInfo);
            }

            dependenciesCandidates = GetDependenciesCandidates(
                new HashSet<ChangeInfo>(changes), bExcludePrivates);
        }

        public List<ChangeInfo> GetDependenciesCandidates(
            HashSet<ChangeInfo> selectedChanges, bool bExcludePrivates)
        {
            return mChanges.Where(c => !selectedChanges.Contains(c) &&
                (!bExcludePrivates || c.IsControlled())).ToList();
        }

        static IEnumerable<PendingChangeInfo> GetLeaves(IEnumerable<IPlasticTreeNode> nodes)
        {
            foreach (IPlasticTreeNode node in nodes)
            {
                PendingChangeInfo change = node as PendingChangeInfo;
                if (change != null)
                {
                    yield return change;
                    continue;
                }

                foreach (PendingChangeInfo leaf in GetLeaves(node.GetChildren()))
                    yield return leaf;
            }
        }

        readonly List<IPlasticTreeNode> mNodes;
        readonly List<ChangeInfo> mChanges;
    }

    public static class BuildPendingChangesTree
    {
        /// <summary>
        /// With changelists, the changes in none of the workspace's changelists go to the default
        /// one; with categories, each group holds a category per kind of change.
        /// </summary>
        public static PendingChangesTree FromChanges(
            WorkspaceInfo wkInfo,
            List<ChangeInfo> changes,
            PendingChangesViewCheckedStateManager checkedStateManager,
            bool bUseChangelists,
            bool bGroupInCategories,
            bool bViewAsATree)
        {
            List<IPlasticTreeNode> nodes = new List<IPlasticTreeNode>();
            string wkRoot = bViewAsATree ? wkInfo.ClientPath : null;

            if (!bUseChangelists)
            {
                nodes.AddRange(BuildGroup(changes, null, checkedStateManager, bGroupInCategories, wkRoot));
                return new PendingChangesTree(nodes, changes);
            }

            List<ChangeInfo> pending = new List<ChangeInfo>(changes);

            ChangelistNode defaultNode = new ChangelistNode(new ChangeListInfo
            {
                Name = PlasticLocalization.GetString(PlasticLocalization.Name.DefaultChangelist),
                Type = ChangeListType.Default
            });
            nodes.Add(defaultNode);

            foreach (ChangelistData data in Workspaces.GetMetadata(wkInfo).Changelists)
            {
                ChangelistNode node = new ChangelistNode(new ChangeListInfo
                {
                    Name = data.Name,
                    Description = data.Description,
                    IsPersistent = data.IsPersistent,
                    Type = ChangeListType.Regular
                });

                HashSet<string> paths = new HashSet<string>(data.Paths);
                List<ChangeInfo> inChangelist = pending.Where(c =>
                    paths.Contains(Workspaces.ToWorkspacePath(wkInfo.ClientPath, c.Path))).ToList();

                if (inChangelist.Count == 0 && !data.IsPersistent)
                    continue;

                pending.RemoveAll(inChangelist.Contains);
                node.Children.AddRange(
                    BuildGroup(inChangelist, node, checkedStateManager, bGroupInCategories, wkRoot));
                nodes.Add(node);
            }

            defaultNode.Children.AddRange(
                BuildGroup(pending, defaultNode, checkedStateManager, bGroupInCategories, wkRoot));

            return new PendingChangesTree(nodes, changes);
        }

        static List<IPlasticTreeNode> BuildGroup(
            List<ChangeInfo> changes,
            IPlasticTreeNode parent,
            PendingChangesViewCheckedStateManager checkedStateManager,
            bool bGroupInCategories,
            string wkRoot)
        {
            List<IPlasticTreeNode> result = new List<IPlasticTreeNode>();

            if (!bGroupInCategories)
            {
                foreach (ChangeInfo change in changes)
                    AddChange(result, parent, change, wkRoot, checkedStateManager);
                return result;
            }

            Dictionary<PendingChangeCategory.Type, PendingChangeCategory> categories =
                new Dictionary<PendingChangeCategory.Type, PendingChangeCategory>();

            foreach (ChangeInfo change in changes)
            {
                PendingChangeCategory.Type type = PendingChangeCategory.GetCategoryType(change);

                PendingChangeCategory category;
                if (!categories.TryGetValue(type, out category))
                {
                    category = new PendingChangeCategory(type, parent);
                    categories.Add(type, category);
                }

                category.Changes.Add(
                    AddChange(category.Children, category, change, wkRoot, checkedStateManager));
            }

            result.AddRange(categories.OrderBy(c => c.Key).Select(c => c.Value));
            return result;
        }

        // With the tree of folders (a workspace root given), a change goes below a node per
        // folder of its path; folders come before the changes beside them.
        static PendingChangeInfo AddChange(
            List<IPlasticTreeNode> nodes,
            IPlasticTreeNode parent,
            ChangeInfo change,
            string wkRoot,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            string[] names = wkRoot == null ? new string[1] :
                Workspaces.ToWorkspacePath(wkRoot, change.Path).Split('/', StringSplitOptions.RemoveEmptyEntries);

            foreach (string name in names.Take(names.Length - 1))
            {
                PendingChangeFolder folder = nodes.OfType<PendingChangeFolder>().FirstOrDefault(f => f.Name == name);

                if (folder == null)
                {
                    folder = new PendingChangeFolder(name, parent);
                    nodes.Insert(nodes.OfType<PendingChangeFolder>().Count(), folder);
                }

                nodes = folder.Children;
                parent = folder;
            }

            PendingChangeInfo result = new PendingChangeInfo(change, parent, checkedStateManager);
            nodes.Add(result);
            return result;
        }
    }
}
