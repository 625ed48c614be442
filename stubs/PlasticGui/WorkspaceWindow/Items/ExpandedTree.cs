// Stand-in for the GUI library's workspace explorer model: the workspace folder as a tree whose
// folders list their items on demand, each with its pending status, size, date, type, the
// changeset, branch and author of its loaded revision, and its lock; over the stand-in server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    public enum VfsFileState
    {
        None,
        Online,
        Offline
    }

    public class LockStatus
    {
        public string Owner { get; set; }
        public bool IsLocked { get; set; }
        public bool IsRetained { get; set; }
    }

    public class LockStatusCache
    {
        public void FillCache(WorkspaceInfo wkInfo)
        {
            Dictionary<string, LockStatus> locks = Store.Load(
                Workspaces.GetRepositorySpec(wkInfo)).Locks.ToDictionary(
                l => l.Path,
                l => new LockStatus
                {
                    Owner = l.Owner,
                    IsLocked = l.Status != "Retained",
                    IsRetained = l.Status == "Retained"
                });

            lock (mLock)
                mLocks = locks;
        }

        // Null when the item has no lock (or the cache was not filled).
        public LockStatus GetLockStatus(WorkspaceTreeNode node, string fullPath)
        {
            lock (mLock)
            {
                LockStatus result;
                return mLocks.TryGetValue(node.Path, out result) ? result : null;
            }
        }

        Dictionary<string, LockStatus> mLocks = new Dictionary<string, LockStatus>();

        readonly object mLock = new object();
    }

    public class ExpandedTree : IPlasticTree
    {
        public ExpandedTree(
            WorkspaceInfo wkInfo, LockStatusCache lockStatusCache, Action branchesLoadedDelegate)
        {
            mWkInfo = wkInfo;
            mBranchesLoadedDelegate = branchesLoadedDelegate;
        }

        // Reads the workspace's status and loaded revisions again and starts a new root.
        public void Reload()
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(mWkInfo);
            RepositorySpec repSpec = Workspaces.GetRepositorySpec(mWkInfo);

            Dictionary<string, WorkspaceChangeType> status = new Dictionary<string, WorkspaceChangeType>();
            foreach (WorkspaceChange change in Workspaces.GetStatus(mWkInfo))
            {
                status[change.Path] = change.Type;

                if (change.OldPath != null)
                    status[change.OldPath] = WorkspaceChangeType.Deleted;
            }

            Dictionary<string, WorkspaceTreeNode> controlled = new Dictionary<string, WorkspaceTreeNode>();
            foreach (KeyValuePair<string, string> file in metadata.Files)
                controlled[file.Key] = new WorkspaceTreeNode
                {
                    Path = file.Key,
                    Hash = file.Value,
                    RepSpec = repSpec,
                    IsBinary = metadata.BinaryFiles.Contains(file.Key)
                };

            // a moved item stays controlled at its new place
            foreach (MoveData move in metadata.Moves.Where(m => controlled.ContainsKey(m.Source)))
                controlled[move.Destination] = new WorkspaceTreeNode
                {
                    Path = move.Destination,
                    Hash = controlled[move.Source].Hash,
                    RepSpec = repSpec,
                    IsBinary = controlled[move.Source].IsBinary
                };

            foreach (XlinkData xlink in metadata.Xlinks)
                controlled[xlink.Path] = new WorkspaceTreeNode
                {
                    Path = xlink.Path,
                    RepSpec = repSpec,
                    Xlink = ToXlink(xlink)
                };

            mLoadedChangesetId = metadata.ChangesetId;
            mRoot = new ExpandedTreeNode(this, null, "/", true, status, controlled, repSpec);
        }

        // Lists a folder's items again the next time they are asked for.
        public void ReloadNode(ExpandedTreeNode node)
        {
            node.ClearChildren();
        }

        /// <summary>
        /// The changeset, branch and author of a folder's loaded files come from the repository's
        /// history, off the UI thread; the explorer is told to redraw once they are there.
        /// </summary>
        public void QueueBranchLoadIfNecessary(ExpandedTreeNode node)
        {
            List<WorkspaceTreeNode> toLoad = node.GetChildren().Cast<ExpandedTreeNode>()
                .Append(node)
                .Select(n => n.ControlledNode)
                .Where(n => n != null && n.ChangesetId == 0 && n.BranchName == null)
                .ToList();

            if (toLoad.Count == 0)
                return;

            RepositorySpec repSpec = ExpandedTreeNode.GetRepositorySpec(node);
            long loadedChangesetId = mLoadedChangesetId;

            Codice.Client.Common.Threading.IThreadWaiter waiter =
                Codice.Client.Common.Threading.ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    RepositoryData data = Store.Load(repSpec);

                    foreach (WorkspaceTreeNode controlledNode in toLoad)
                    {
                        ChangesetInfo revision = FindRevisionChangeset(
                            data, loadedChangesetId, controlledNode.Path, controlledNode.Hash);

                        controlledNode.Owner = revision.Owner == null ? null : revision.Owner.Data;
                        controlledNode.ChangesetId = revision.ChangesetId;
                        controlledNode.BranchName = revision.BranchName;
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception == null && mBranchesLoadedDelegate != null)
                        mBranchesLoadedDelegate();
                });
        }

        // Empty until the branch of the item's loaded revision is known.
        public static string GetBranchName(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null || node.ControlledNode.BranchName == null)
                return string.Empty;

            return node.ControlledNode.BranchName;
        }

        public ExpandedTreeNode GetRootNode()
        {
            return mRoot;
        }

        public List<IPlasticTreeNode> GetNodes()
        {
            return mRoot == null ? new List<IPlasticTreeNode>() : new List<IPlasticTreeNode> { mRoot };
        }

        public string GetFullPath(ExpandedTreeNode node)
        {
            return node == null ? null : node.GetFullPath();
        }

        public bool IsRootNode(string path)
        {
            return GetRelativePath(path) == string.Empty;
        }

        // the local path below the workspace root, with the platform's separators
        public string GetRelativePath(string path)
        {
            string relative = Path.GetRelativePath(mWkInfo.ClientPath, path);
            return relative == "." ? string.Empty : relative;
        }

        public void ExpandNodeIfNotExpanded(ExpandedTreeNode node)
        {
            node.GetChildren();
        }

        // null when the folder has no item of that name
        public ExpandedTreeNode GetChild(ExpandedTreeNode parent, string name)
        {
            return parent.GetChildren().FirstOrDefault(
                c => string.Equals(ExpandedTreeNode.GetName(c), name, StringComparison.Ordinal));
        }

        public SelectedPathsGroupInfo GetSelectedGroupInfo(List<ExpandedTreeNode> nodes)
        {
            SelectedPathsGroupInfo result = new SelectedPathsGroupInfo();

            foreach (ExpandedTreeNode node in nodes)
                result.Add(node.RelativePath, ExpandedTreeNode.IsDirectory(node),
                    IsControlled(node), node.ChangeType, node.RelativePath == "/",
                    node.ControlledNode != null && node.ControlledNode.Xlink != null);

            return result;
        }

        static Codice.Client.BaseCommands.XLinkCmdImpl.Xlink ToXlink(XlinkData data)
        {
            RepositorySpec target = RepositorySpec.BuildFromNameAndResolvedServer(data.Repository, data.Server);
            ChangesetInfo changeset = Store.Load(target).Changesets.Find(c => c.ChangesetId == data.ChangesetId);

            return new Codice.Client.BaseCommands.XLinkCmdImpl.Xlink
            {
                Name = Path.GetFileName(data.Path),
                RepSpec = target,
                ChangesetGuid = changeset == null ? Guid.Empty : changeset.GUID,
                Root = data.Root,
                Writable = data.Writable,
                RelativeServer = data.RelativeServer,
                ExpansionRules = data.ExpansionRules.Select(rule => new ExpansionRuleData
                {
                    SourceBranch = new BranchInfo { GUID = Guid.Parse(rule.Key) },
                    DestinationBranch = new BranchInfo { GUID = Guid.Parse(rule.Value) }
                }).ToList()
            };
        }

        // a folder is controlled unless everything in it is private
        static bool IsControlled(ExpandedTreeNode node)
        {
            if (node.ControlledNode != null)
                return true;

            return ExpandedTreeNode.IsDirectory(node) && (node.ChangeType &
                (WorkspaceChangeType.Private | WorkspaceChangeType.Ignored | WorkspaceChangeType.Added)) == 0;
        }

        // null unless the node is a file with a loaded revision
        public DiffInfo GetDiffInfoForDiffWithPrevious(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null || ExpandedTreeNode.IsDirectory(node))
                return null;

            return new DiffInfo
            {
                WkInfo = mWkInfo,
                RepSpec = ExpandedTreeNode.GetRepositorySpec(node),
                Name = ExpandedTreeNode.GetName(node),
                CmPath = node.RelativePath,
                ChangesetId = FindRevisionChangeset(Store.Load(ExpandedTreeNode.GetRepositorySpec(node)),
                    mLoadedChangesetId, node.ControlledNode.Path, node.ControlledNode.Hash).ChangesetId
            };
        }

        internal WorkspaceInfo WkInfo { get { return mWkInfo; } }

        // The changeset that brought a file's loaded content: the oldest of the loaded
        // changeset's ancestors that still has that content.
        internal static ChangesetInfo FindRevisionChangeset(
            RepositoryData data, long changesetId, string path, string hash)
        {
            ChangesetInfo result = Repository.GetChangeset(data, changesetId);

            while (result.ParentId >= 0 && data.Trees.ContainsKey(result.ParentId))
            {
                string parentHash;
                if (!data.Trees[result.ParentId].TryGetValue(path, out parentHash) || parentHash != hash)
                    break;

                result = Repository.GetChangeset(data, result.ParentId);
            }

            return result;
        }

        ExpandedTreeNode mRoot;
        long mLoadedChangesetId;

        readonly WorkspaceInfo mWkInfo;
        readonly Action mBranchesLoadedDelegate;
    }

    public class ExpandedTreeNode : IPlasticTreeNode
    {
        public enum IconType
        {
            PrivateDirectory,
            IgnoredDirectory,
            AddedDirectory,
            DeletedDirectory,
            CheckedOutDirectory,
            ControlledDirectory,
            PrivateFile,
            IgnoredFile,
            AddedFile,
            DeletedFile,
            CheckedOutFile,
            ChangedFile,
            ControlledFile,
            OfflineFile,
            VfsFile
        }

        public string RelativePath { get; private set; }
        public WorkspaceTreeNode ControlledNode { get; private set; }
        public VfsFileState VfsFileState { get { return VfsFileState.None; } }

        internal ExpandedTreeNode(
            ExpandedTree tree,
            ExpandedTreeNode parent,
            string relativePath,
            bool bIsDirectory,
            Dictionary<string, WorkspaceChangeType> status,
            Dictionary<string, WorkspaceTreeNode> controlled,
            RepositorySpec repSpec)
        {
            mTree = tree;
            mParent = parent;
            RelativePath = relativePath;
            mbIsDirectory = bIsDirectory;
            mStatus = status;
            mControlled = controlled;
            mRepSpec = repSpec;

            WorkspaceTreeNode controlledNode;
            if (controlled.TryGetValue(relativePath, out controlledNode))
                ControlledNode = controlledNode;

            // a controlled folder (an xlink) is no private one, nor is what an xlink holds; a file
            // made after the status was read is
            if (!status.TryGetValue(relativePath, out mChangeType))
                mChangeType = bIsDirectory && ControlledNode == null ?
                    GetDirectoryChangeType() :
                    ControlledNode == null && !IsInsideXlink(parent) ?
                        WorkspaceChangeType.Private : WorkspaceChangeType.None;

            // a folder holding loaded items is controlled too (a paste destination, an xlink's parent)
            if (ControlledNode == null && bIsDirectory && mChangeType == WorkspaceChangeType.None)
                ControlledNode = new WorkspaceTreeNode { Path = relativePath, RepSpec = repSpec };
        }

        // A folder's items listed again are the same items.
        object IPlasticTreeNode.GetKey()
        {
            return RelativePath;
        }

        public string GetFullPath()
        {
            return Workspaces.ToLocalPath(mTree.WkInfo.ClientPath, RelativePath);
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        public List<ExpandedTreeNode> GetChildren()
        {
            return GetChildNodes().Cast<ExpandedTreeNode>().ToList();
        }

        List<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return GetChildNodes();
        }

        // A folder lists what is on disk plus the loaded items deleted from it, folders first.
        List<IPlasticTreeNode> GetChildNodes()
        {
            if (!mbIsDirectory)
                return new List<IPlasticTreeNode>();

            if (mChildren != null)
                return mChildren;

            string prefix = RelativePath == "/" ? "/" : RelativePath + "/";
            SortedDictionary<string, bool> entries = new SortedDictionary<string, bool>(StringComparer.Ordinal);

            if (Directory.Exists(GetFullPath()))
            {
                foreach (string entry in Directory.EnumerateFileSystemEntries(GetFullPath()))
                {
                    string name = Path.GetFileName(entry);
                    if (RelativePath == "/" && name == WorkspaceMetadata.DIRECTORY)
                        continue;

                    entries[prefix + name] = Directory.Exists(entry);
                }
            }

            foreach (string path in mControlled.Keys.Where(p => p.StartsWith(prefix, StringComparison.Ordinal)))
            {
                string rest = path.Substring(prefix.Length);
                int slash = rest.IndexOf('/');
                string child = prefix + (slash < 0 ? rest : rest.Substring(0, slash));

                if (!entries.ContainsKey(child))
                    entries[child] = slash >= 0;
            }

            mChildren = entries.OrderBy(e => e.Value ? 0 : 1)
                .Select(e => (IPlasticTreeNode)new ExpandedTreeNode(
                    mTree, this, e.Key, e.Value, mStatus, mControlled, mRepSpec))
                .ToList();

            return mChildren;
        }

        internal void ClearChildren()
        {
            mChildren = null;
        }

        public static bool IsRootNode(ExpandedTreeNode node)
        {
            return node.mParent == null;
        }

        public static bool IsNodeInsideSymlink(ExpandedTreeNode node)
        {
            for (ExpandedTreeNode parent = node.mParent; parent != null; parent = parent.mParent)
            {
                if (IsSymlink(parent))
                    return true;
            }
            return false;
        }

        static bool IsInsideXlink(ExpandedTreeNode node)
        {
            for (; node != null; node = node.mParent)
            {
                if (node.ControlledNode != null && node.ControlledNode.Xlink != null)
                    return true;
            }
            return false;
        }

        internal WorkspaceChangeType ChangeType { get { return mChangeType; } }

        public static bool IsDirectory(ExpandedTreeNode node)
        {
            return node.mbIsDirectory;
        }

        public static bool IsSymlink(ExpandedTreeNode node)
        {
            FileSystemInfo info = node.mbIsDirectory
                ? new DirectoryInfo(node.GetFullPath()) : (FileSystemInfo)new FileInfo(node.GetFullPath());
            return info.Exists && info.LinkTarget != null;
        }

        public static string GetName(ExpandedTreeNode node)
        {
            return node.RelativePath == "/" ? node.mTree.WkInfo.Name : Path.GetFileName(node.RelativePath);
        }

        public static RepositorySpec GetRepositorySpec(ExpandedTreeNode node)
        {
            return node.mRepSpec;
        }

        public static IconType GetIconType(
            WorkspaceInfo wkInfo, LockStatusCache lockStatusCache, ExpandedTreeNode node)
        {
            WorkspaceChangeType type = node.mChangeType;
            bool bDir = node.mbIsDirectory;

            if ((type & WorkspaceChangeType.Ignored) != 0)
                return bDir ? IconType.IgnoredDirectory : IconType.IgnoredFile;
            if ((type & WorkspaceChangeType.Private) != 0)
                return bDir ? IconType.PrivateDirectory : IconType.PrivateFile;
            if ((type & WorkspaceChangeType.Added) != 0)
                return bDir ? IconType.AddedDirectory : IconType.AddedFile;
            if ((type & WorkspaceChangeType.Deleted) != 0)
                return bDir ? IconType.DeletedDirectory : IconType.DeletedFile;
            if ((type & (WorkspaceChangeType.CheckedOut | WorkspaceChangeType.Moved)) != 0)
                return bDir ? IconType.CheckedOutDirectory : IconType.CheckedOutFile;
            if ((type & WorkspaceChangeType.Changed) != 0)
                return bDir ? IconType.CheckedOutDirectory : IconType.ChangedFile;

            return bDir ? IconType.ControlledDirectory : IconType.ControlledFile;
        }

        public static string GetColumnText(
            WorkspaceInfo wkInfo, ExpandedTreeNode node, LockStatusCache lockStatusCache, string columnName)
        {
            if (columnName == Column(PlasticLocalization.Name.ItemColumn))
                return GetName(node);

            if (columnName == Column(PlasticLocalization.Name.StatusColumn))
                return GetStatusText(node, lockStatusCache);

            FileInfo file = new FileInfo(node.GetFullPath());

            if (columnName == Column(PlasticLocalization.Name.SizeColumn))
                return node.mbIsDirectory || !file.Exists ? string.Empty : GetSizeText(file.Length);

            if (columnName == Column(PlasticLocalization.Name.DateColumn))
            {
                DateTime date = node.mbIsDirectory ? Directory.GetLastWriteTime(node.GetFullPath()) : file.LastWriteTime;
                return node.mbIsDirectory || file.Exists ? date.ToString("g") : string.Empty;
            }

            if (columnName == Column(PlasticLocalization.Name.TypeColumn))
                return GetTypeText(node, file);

            if (columnName == Column(PlasticLocalization.Name.RepositoryColumn))
                return node.mRepSpec.Name;

            if (node.ControlledNode == null)
                return string.Empty;

            if (columnName == Column(PlasticLocalization.Name.CreatedBy))
                return node.ControlledNode.Owner;

            if (columnName == Column(PlasticLocalization.Name.RevisionColumn))
                return node.ControlledNode.BranchName == null ? string.Empty : "cs:" + node.ControlledNode.ChangesetId;

            if (columnName == Column(PlasticLocalization.Name.BranchColumn))
                return node.ControlledNode.BranchName;

            return string.Empty;
        }

        public static string GetStatus(
            WorkspaceInfo wkInfo, ExpandedTreeNode node, LockStatusCache lockStatusCache)
        {
            return GetStatusText(node, lockStatusCache);
        }

        static string GetStatusText(ExpandedTreeNode node, LockStatusCache lockStatusCache)
        {
            if (node.ControlledNode != null)
            {
                LockStatus lockStatus = lockStatusCache.GetLockStatus(node.ControlledNode, node.GetFullPath());

                if (lockStatus != null)
                    return PlasticLocalization.GetString(lockStatus.IsRetained ?
                        PlasticLocalization.Name.ItemStatusRetained :
                        PlasticLocalization.Name.ItemStatusLocked, lockStatus.Owner);
            }

            WorkspaceChangeType type = node.mChangeType;

            if ((type & WorkspaceChangeType.Ignored) != 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ItemStatusIgnored);
            if ((type & WorkspaceChangeType.Private) != 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ItemStatusPrivate);
            if ((type & WorkspaceChangeType.Added) != 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ItemStatusAdded);
            if ((type & WorkspaceChangeType.Deleted) != 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ItemStatusDeleted);
            if ((type & WorkspaceChangeType.Moved) != 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.MovedItem);
            if ((type & WorkspaceChangeType.CheckedOut) != 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ItemStatusCheckedOut);
            if ((type & WorkspaceChangeType.Changed) != 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ItemStatusChanged);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ItemStatusControlled);
        }

        static string GetTypeText(ExpandedTreeNode node, FileInfo file)
        {
            if (node.mbIsDirectory)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ItemTypeDirectory);

            if (!file.Exists)
                return string.Empty;

            byte[] head = new byte[Math.Min(8000, (int)Math.Min(file.Length, int.MaxValue))];
            using (FileStream stream = file.OpenRead())
                stream.ReadExactly(head, 0, head.Length);

            return PlasticLocalization.GetString(Array.IndexOf(head, (byte)0) >= 0 ?
                PlasticLocalization.Name.ItemTypeBinary : PlasticLocalization.Name.ItemTypeText);
        }

        internal static string GetSizeText(long bytes)
        {
            if (bytes < 1024)
                return bytes + " bytes";

            return bytes < 1024 * 1024
                ? string.Format("{0:0.#} KB", bytes / 1024.0)
                : string.Format("{0:0.#} MB", bytes / (1024.0 * 1024));
        }

        static string Column(PlasticLocalization.Name name)
        {
            return PlasticLocalization.GetString(name);
        }

        // A folder is private when nothing under it is controlled or added, added when only
        // added items are, and controlled otherwise.
        WorkspaceChangeType GetDirectoryChangeType()
        {
            if (RelativePath == "/")
                return WorkspaceChangeType.None;

            string prefix = RelativePath + "/";

            if (mControlled.Keys.Any(p => p.StartsWith(prefix, StringComparison.Ordinal)))
                return WorkspaceChangeType.None;

            return mStatus.Any(s => s.Key.StartsWith(prefix, StringComparison.Ordinal)
                    && (s.Value & WorkspaceChangeType.Added) != 0)
                ? WorkspaceChangeType.Added : WorkspaceChangeType.Private;
        }

        List<IPlasticTreeNode> mChildren;
        WorkspaceChangeType mChangeType;

        readonly ExpandedTree mTree;
        readonly ExpandedTreeNode mParent;
        readonly bool mbIsDirectory;
        readonly Dictionary<string, WorkspaceChangeType> mStatus;
        readonly Dictionary<string, WorkspaceTreeNode> mControlled;
        readonly RepositorySpec mRepSpec;
    }

    public class ExpandedNodesComparer : IComparer<ExpandedTreeNode>
    {
        public ExpandedNodesComparer(WorkspaceInfo wkInfo, string columnName, LockStatusCache lockStatusCache)
        {
            mWkInfo = wkInfo;
            mColumnName = columnName;
            mLockStatusCache = lockStatusCache;
        }

        // Folders go before files; then the column's text decides.
        public int Compare(ExpandedTreeNode x, ExpandedTreeNode y)
        {
            int byKind = ExpandedTreeNode.IsDirectory(y).CompareTo(ExpandedTreeNode.IsDirectory(x));

            if (byKind != 0)
                return byKind;

            return string.Compare(
                ExpandedTreeNode.GetColumnText(mWkInfo, x, mLockStatusCache, mColumnName),
                ExpandedTreeNode.GetColumnText(mWkInfo, y, mLockStatusCache, mColumnName),
                StringComparison.OrdinalIgnoreCase);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly string mColumnName;
        readonly LockStatusCache mLockStatusCache;
    }
}
