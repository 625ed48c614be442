// Stands in for the GUI library's differences calculation: the files that differ between two changesets (or a shelve) of the stand-in server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class RepositoryDifferences
    {
        public const long NO_CHANGESET = -1;

        /// <summary>
        /// Files (not directories) added, deleted or changed from the source changeset to the
        /// destination one, which is a shelve when destinationIsShelve is set; in path order.
        /// </summary>
        public static List<FileDifference> Calculate(
            RepositorySpec repSpec,
            long sourceChangesetId,
            long destinationChangesetId,
            bool destinationIsShelve)
        {
            RepositoryData data = Store.Load(repSpec);

            SortedDictionary<string, string> source = GetTree(data, sourceChangesetId);
            SortedDictionary<string, string> destination = destinationIsShelve ?
                GetShelveTree(data, destinationChangesetId) :
                GetTree(data, destinationChangesetId);

            SortedSet<string> paths = new SortedSet<string>(source.Keys, StringComparer.Ordinal);
            paths.UnionWith(destination.Keys);

            List<FileDifference> result = new List<FileDifference>();
            foreach (string path in paths)
            {
                string sourceHash = GetFileHash(source, path);
                string destinationHash = GetFileHash(destination, path);

                if (sourceHash == destinationHash)
                    continue;

                result.Add(new FileDifference(path, sourceHash, destinationHash)
                {
                    SourceChangesetId = sourceChangesetId,
                    DestinationChangesetId = destinationIsShelve ? NO_CHANGESET : destinationChangesetId
                });
            }
            return result;
        }

        /// <summary>
        /// The changeset a branch starts from: the parent of its first changeset, or its head
        /// when it has none.
        /// </summary>
        public static long GetBranchBase(RepositorySpec repSpec, BranchInfo branch)
        {
            ChangesetInfo first = null;
            foreach (ChangesetInfo changeset in Store.Load(repSpec).Changesets)
            {
                if (changeset.BranchId != branch.Id)
                    continue;
                if (first == null || changeset.ChangesetId < first.ChangesetId)
                    first = changeset;
            }
            return first == null ? branch.Changeset : first.ParentId;
        }

        public static long GetShelveBase(RepositorySpec repSpec, long shelveId)
        {
            foreach (ChangesetInfo shelve in Store.Load(repSpec).Shelves)
            {
                if (shelve.ChangesetId == shelveId)
                    return shelve.ParentId;
            }
            return NO_CHANGESET;
        }

        /// <summary>
        /// A file's text, decoded as its byte order mark says (UTF-8 without one); empty for
        /// no hash.
        /// </summary>
        public static string GetText(RepositorySpec repSpec, string hash)
        {
            if (hash == null)
                return string.Empty;

            using (StreamReader reader = new StreamReader(
                new MemoryStream(Store.GetBlob(repSpec, hash)), new UTF8Encoding(false), true))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The text a workspace file had when it was loaded (its base); empty when it is new.
        /// </summary>
        public static string GetBaseText(WorkspaceInfo wkInfo, string localPath)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);

            string hash;
            metadata.Files.TryGetValue(
                Workspaces.ToWorkspacePath(wkInfo.ClientPath, localPath), out hash);

            return GetText(Workspaces.GetRepositorySpec(wkInfo), GetFileHash(hash));
        }

        static string GetFileHash(SortedDictionary<string, string> tree, string path)
        {
            string hash;
            tree.TryGetValue(path, out hash);
            return GetFileHash(hash);
        }

        static string GetFileHash(string hash)
        {
            if (string.IsNullOrEmpty(hash) || hash == Workspaces.DELETED)
                return null;
            return hash;
        }

        static SortedDictionary<string, string> GetTree(RepositoryData data, long changesetId)
        {
            SortedDictionary<string, string> tree;
            if (changesetId == NO_CHANGESET || !data.Trees.TryGetValue(changesetId, out tree))
                return new SortedDictionary<string, string>(StringComparer.Ordinal);
            return tree;
        }

        /// <summary>
        /// A shelve keeps only what it changed over the changeset it was made on.
        /// </summary>
        static SortedDictionary<string, string> GetShelveTree(RepositoryData data, long shelveId)
        {
            long baseId = NO_CHANGESET;
            foreach (ChangesetInfo shelve in data.Shelves)
            {
                if (shelve.ChangesetId == shelveId)
                    baseId = shelve.ParentId;
            }

            SortedDictionary<string, string> result = new SortedDictionary<string, string>(
                GetTree(data, baseId), StringComparer.Ordinal);

            SortedDictionary<string, string> changes;
            if (data.ShelveTrees.TryGetValue(shelveId, out changes))
            {
                foreach (KeyValuePair<string, string> change in changes)
                    result[change.Key] = change.Value;
            }
            return result;
        }
    }
}
