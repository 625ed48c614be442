// Stands in for the workspace server's content of a changeset: the tree of its items with each file's revision, read from the stand-in server.
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using StandInServer;

namespace Codice.CM.WorkspaceServer.Tree
{
    public class TreeContent
    {
        public RepositorySpec RepSpec { get; private set; }
        public long ChangesetId { get; private set; }
        public TreeNode Root { get; private set; }

        TreeContent(RepositorySpec repSpec, long changesetId, TreeNode root)
        {
            RepSpec = repSpec;
            ChangesetId = changesetId;
            Root = root;
        }

        /// <summary>
        /// A file's revision is the one of the changeset that last changed it on the way to this
        /// changeset; a directory takes the revision of the newest file under it.
        /// </summary>
        public static TreeContent Load(RepositorySpec repSpec, long changesetId)
        {
            RepositoryData data = Store.Load(repSpec);

            SortedDictionary<string, string> tree;
            if (!data.Trees.TryGetValue(changesetId, out tree))
                throw new CmClientException("The changeset {0} does not exist.", changesetId);

            Dictionary<long, ChangesetInfo> changesets = new Dictionary<long, ChangesetInfo>();
            foreach (ChangesetInfo changeset in data.Changesets)
                changesets[changeset.ChangesetId] = changeset;

            TreeNode root = new TreeNode(string.Empty, BuildDirectoryRevision(changesets[changesetId]));
            Dictionary<string, TreeNode> directories = new Dictionary<string, TreeNode>(StringComparer.Ordinal);
            directories["/"] = root;

            foreach (KeyValuePair<string, string> entry in tree)
            {
                if (entry.Value == Workspaces.DELETED)
                    continue;

                bool bIsDirectory = entry.Value.Length == 0;
                TreeNode parent = GetDirectory(directories, GetParentPath(entry.Key), changesets[changesetId]);

                if (bIsDirectory)
                {
                    GetDirectory(directories, entry.Key, changesets[changesetId]);
                    continue;
                }

                ChangesetInfo creator = FindCreator(data, changesets, changesetId, entry.Key, entry.Value);
                TreeNode file = new TreeNode(
                    GetName(entry.Key),
                    BuildFileRevision(repSpec, entry.Key, entry.Value, creator));
                parent.Children.Add(file);
            }

            return new TreeContent(repSpec, changesetId, root);
        }

        /// <summary>
        /// The item id of the stand-in server: a path names its item.
        /// </summary>
        public static long GetItemId(string path)
        {
            long result = unchecked((long)14695981039346656037UL);
            foreach (char c in path)
                result = unchecked((result ^ c) * 1099511628211L);
            return result;
        }

        static ChangesetInfo FindCreator(
            RepositoryData data,
            Dictionary<long, ChangesetInfo> changesets,
            long changesetId,
            string path,
            string hash)
        {
            ChangesetInfo result = changesets[changesetId];

            while (true)
            {
                ChangesetInfo parent;
                SortedDictionary<string, string> parentTree;
                string parentHash;

                if (!changesets.TryGetValue(result.ParentId, out parent) ||
                    !data.Trees.TryGetValue(parent.ChangesetId, out parentTree) ||
                    !parentTree.TryGetValue(path, out parentHash) ||
                    parentHash != hash)
                    return result;

                result = parent;
            }
        }

        static TreeNode GetDirectory(
            Dictionary<string, TreeNode> directories, string path, ChangesetInfo changeset)
        {
            TreeNode result;
            if (directories.TryGetValue(path, out result))
                return result;

            TreeNode parent = GetDirectory(directories, GetParentPath(path), changeset);
            result = new TreeNode(GetName(path), BuildDirectoryRevision(changeset));
            result.RevInfo.ItemId = GetItemId(path);
            parent.Children.Add(result);
            directories[path] = result;
            return result;
        }

        static RevisionInfo BuildDirectoryRevision(ChangesetInfo changeset)
        {
            RevisionInfo result = BuildRevision(changeset);
            result.Type = EnumRevisionType.enDirectory;
            result.ItemId = GetItemId("/");
            return result;
        }

        static RevisionInfo BuildFileRevision(
            RepositorySpec repSpec, string path, string hash, ChangesetInfo changeset)
        {
            byte[] content = Store.GetBlob(repSpec, hash);

            RevisionInfo result = BuildRevision(changeset);
            result.Type = Array.IndexOf(content, (byte)0) >= 0 ?
                EnumRevisionType.enBinaryFile : EnumRevisionType.enTextFile;
            result.ItemId = GetItemId(path);
            result.Hash = hash;
            result.Size = content.Length;
            return result;
        }

        static RevisionInfo BuildRevision(ChangesetInfo changeset)
        {
            RevisionInfo result = new RevisionInfo();
            result.ChangesetId = changeset.ChangesetId;
            result.BranchId = changeset.BranchId;
            result.Owner = changeset.Owner;
            result.UtcTimeStamp = changeset.UtcTimeStamp;
            result.Comment = changeset.Comment;
            return result;
        }

        static string GetParentPath(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash <= 0 ? "/" : path.Substring(0, slash);
        }

        static string GetName(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}
