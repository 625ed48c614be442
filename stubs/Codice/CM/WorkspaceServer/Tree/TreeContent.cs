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
        /// changeset; a directory's is this changeset's.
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

                TreeNode file = new TreeNode(
                    GetName(entry.Key),
                    BuildFileRevision(repSpec, data, changesets, changesetId, entry.Key));
                parent.Children.Add(file);
            }

            return new TreeContent(repSpec, changesetId, root);
        }

        static TreeNode GetDirectory(
            Dictionary<string, TreeNode> directories, string path, ChangesetInfo changeset)
        {
            TreeNode result;
            if (directories.TryGetValue(path, out result))
                return result;

            TreeNode parent = GetDirectory(directories, GetParentPath(path), changeset);
            result = new TreeNode(GetName(path), BuildDirectoryRevision(changeset));
            result.RevInfo.ItemId = Revisions.GetItemId(path);
            parent.Children.Add(result);
            directories[path] = result;
            return result;
        }

        static RevisionInfo BuildDirectoryRevision(ChangesetInfo changeset)
        {
            RevisionInfo result = BuildRevision(changeset);
            result.Type = EnumRevisionType.enDirectory;
            result.ItemId = Revisions.GetItemId("/");
            return result;
        }

        /// <summary>
        /// The revision of the changeset that last changed the file on the way to this one.
        /// </summary>
        static RevisionInfo BuildFileRevision(
            RepositorySpec repSpec,
            RepositoryData data,
            Dictionary<long, ChangesetInfo> changesets,
            long changesetId,
            string path)
        {
            RevisionInfo result = Revisions.Get(data, changesetId, path);
            byte[] content = Store.GetBlob(repSpec, result.Hash);

            result.Type = Array.IndexOf(content, (byte)0) >= 0 ?
                EnumRevisionType.enBinaryFile : EnumRevisionType.enTextFile;
            result.BranchId = changesets[result.ChangesetId].BranchId;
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
