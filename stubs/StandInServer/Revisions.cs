// Stand-in server: the revisions of the items of a repository. The store keeps trees of content
// hashes per changeset; a revision is an item's content since the changeset that brought it, and
// its id joins that changeset and the item's id (a stable number from its path).
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace StandInServer
{
    /// <summary>
    /// Derives revisions on demand from each changeset's path-to-hash tree, not from stored
    /// revision records. Get walks back through parent changesets while the path keeps the same
    /// hash. Each id packs the changeset id into the bits above 32 and a hash of the path into the
    /// bits below.
    /// </summary>
    public static class Revisions
    {
        // null when the item isn't in the changeset's tree
        public static RevisionInfo Get(RepositoryData data, long changesetId, string path)
        {
            string hash = GetHash(data, changesetId, path);

            if (hash == null)
                return null;

            ChangesetInfo introducing = data.Changesets.First(c => c.ChangesetId == changesetId);
            while (true)
            {
                ChangesetInfo parent = data.Changesets.FirstOrDefault(c => c.ChangesetId == introducing.ParentId);

                if (parent == null || introducing.ParentId == introducing.ChangesetId ||
                    GetHash(data, parent.ChangesetId, path) != hash)
                    break;

                introducing = parent;
            }

            return Build(data, introducing, path, hash);
        }

        public static RevisionInfo Find(RepositoryData data, long revisionId)
        {
            long changesetId = revisionId >> 32;
            long itemId = revisionId & 0xFFFFFFFFL;

            SortedDictionary<string, string> tree;
            if (!data.Trees.TryGetValue(changesetId, out tree))
                return null;

            string path = tree.Keys.FirstOrDefault(p => GetItemId(p) == itemId);

            if (path == null)
                return null;

            return Build(data, data.Changesets.First(c => c.ChangesetId == changesetId), path, tree[path]);
        }

        public static string GetPath(RepositoryData data, long revisionId)
        {
            SortedDictionary<string, string> tree;
            if (!data.Trees.TryGetValue(revisionId >> 32, out tree))
                return null;

            return tree.Keys.FirstOrDefault(p => GetItemId(p) == (revisionId & 0xFFFFFFFFL));
        }

        public static long GetItemId(string path)
        {
            uint hash = 2166136261;
            foreach (char c in path)
                hash = (hash ^ c) * 16777619;
            return hash & 0x7FFFFFFF;
        }

        static RevisionInfo Build(RepositoryData data, ChangesetInfo changeset, string path, string hash)
        {
            long itemId = GetItemId(path);

            return new RevisionInfo
            {
                Id = (changeset.ChangesetId << 32) | itemId,
                ItemId = itemId,
                ChangesetId = changeset.ChangesetId,
                RepId = data.Info.Id,
                Hash = hash,
                Type = hash == string.Empty ? EnumRevisionType.enDirectory : EnumRevisionType.enTextFile,
                Owner = changeset.Owner,
                UtcTimeStamp = changeset.UtcTimeStamp,
                Comment = changeset.Comment
            };
        }

        static string GetHash(RepositoryData data, long changesetId, string path)
        {
            SortedDictionary<string, string> tree;
            string hash;

            if (!data.Trees.TryGetValue(changesetId, out tree) || !tree.TryGetValue(path, out hash))
                return null;

            return hash;
        }
    }
}
