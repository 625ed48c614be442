// Stand-in server: a merge's common ancestor in the changeset graph (parents and merge links), the moves on each side since it, and the changes and conflicts between three trees.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;

namespace StandInServer
{
    public enum MergeItemKind
    {
        Added,
        Changed,
        Deleted,
        FileConflict,
        AddedInBoth,
        DeletedChanged,
        ChangedDeleted,
        MoveDelete,
        DivergentMove,
        MovedEvilTwin,
        MoveAdd,
        AddMove
    }

    /// <summary>
    /// One file of a merge: its content hash in the ancestor, the source and the destination
    /// (null where it does not exist).
    /// </summary>
    public class MergeItem
    {
        public string Path { get; set; }
        public MergeItemKind Kind { get; set; }
        public string BaseHash { get; set; }
        public string SourceHash { get; set; }
        public string DestinationHash { get; set; }
        // where the ancestor had an item moved on one side and deleted or moved elsewhere on the other
        public string BasePath { get; set; }
        // where the destination has the item when it moved it elsewhere than the source did
        public string DestinationPath { get; set; }
    }

    public static class Merges
    {
        public const string MERGE_LINK = "merge";
        public const string CHERRYPICK_LINK = "cherrypick";
        public const string SUBTRACTIVE_LINK = "subtractive";

        /// <summary>
        /// The newest changeset both reach through parents and merge links (cherry picks and
        /// subtractive merges bring changes, not history); -1 when none.
        /// </summary>
        public static long FindCommonAncestor(RepositoryData data, long sourceId, long destinationId)
        {
            HashSet<long> sourceAncestors = GetAncestors(data, sourceId);
            long result = -1;

            foreach (long id in GetAncestors(data, destinationId))
            {
                if (sourceAncestors.Contains(id) && id > result)
                    result = id;
            }
            return result;
        }

        /// <summary>
        /// What merging the source tree into the destination tree does, from their ancestor:
        /// files only the source changed are changes to apply; files both changed differently
        /// conflict. In path order.
        /// </summary>
        public static List<MergeItem> Calculate(
            IDictionary<string, string> baseTree,
            IDictionary<string, string> sourceTree,
            IDictionary<string, string> destinationTree)
        {
            SortedSet<string> paths = new SortedSet<string>(StringComparer.Ordinal);
            paths.UnionWith(baseTree.Keys);
            paths.UnionWith(sourceTree.Keys);
            paths.UnionWith(destinationTree.Keys);

            List<MergeItem> result = new List<MergeItem>();
            foreach (string path in paths)
            {
                string baseHash = GetFileHash(baseTree, path);
                string sourceHash = GetFileHash(sourceTree, path);
                string destinationHash = GetFileHash(destinationTree, path);

                if (sourceHash == baseHash || sourceHash == destinationHash)
                    continue;

                MergeItemKind kind;
                if (destinationHash == baseHash)
                    kind = baseHash == null ? MergeItemKind.Added :
                        sourceHash == null ? MergeItemKind.Deleted : MergeItemKind.Changed;
                else if (baseHash == null)
                    kind = MergeItemKind.AddedInBoth;
                else if (sourceHash == null)
                    kind = MergeItemKind.DeletedChanged;
                else if (destinationHash == null)
                    kind = MergeItemKind.ChangedDeleted;
                else
                    kind = MergeItemKind.FileConflict;

                result.Add(new MergeItem
                {
                    Path = path,
                    Kind = kind,
                    BaseHash = baseHash,
                    SourceHash = sourceHash,
                    DestinationHash = destinationHash
                });
            }
            return result;
        }

        /// <summary>
        /// As Calculate, with the moves each contributor made since the ancestor (old path ->
        /// new path): a move the other side also moved elsewhere, or deleted, conflicts in place
        /// of the addition the move looks like; an item moved onto one the other side added or
        /// moved there too conflicts as such; a change the other side made to an item one side
        /// only moved goes where it moved.
        /// </summary>
        public static List<MergeItem> Calculate(
            IDictionary<string, string> baseTree,
            IDictionary<string, string> sourceTree,
            IDictionary<string, string> destinationTree,
            IDictionary<string, string> sourceMoves,
            IDictionary<string, string> destinationMoves)
        {
            List<MergeItem> result = Calculate(baseTree, sourceTree, destinationTree);

            foreach (KeyValuePair<string, string> move in sourceMoves)
            {
                string destinationPath;
                destinationMoves.TryGetValue(move.Key, out destinationPath);

                if (destinationPath != null && destinationPath != move.Value ||
                    destinationPath == null && baseTree.ContainsKey(move.Key) &&
                    !destinationTree.ContainsKey(move.Key))
                {
                    result.RemoveAll(i => i.Path == move.Value);
                    result.Add(new MergeItem
                    {
                        Path = move.Value,
                        Kind = destinationPath == null ? MergeItemKind.MoveDelete : MergeItemKind.DivergentMove,
                        BaseHash = GetFileHash(baseTree, move.Key),
                        SourceHash = GetFileHash(sourceTree, move.Value),
                        DestinationHash = destinationPath == null ? null : GetFileHash(destinationTree, destinationPath),
                        BasePath = move.Key,
                        DestinationPath = destinationPath
                    });
                }

                MarkMovedOnto(result, move.Value,
                    destinationMoves.Values.Contains(move.Value) ? MergeItemKind.MovedEvilTwin : MergeItemKind.MoveAdd);

                // Moved here and changed there: the change goes where the item moved.
                MergeItem changed = result.Find(i => i.Path == move.Key && i.Kind == MergeItemKind.DeletedChanged);
                MergeItem added = result.Find(i => i.Path == move.Value && i.Kind == MergeItemKind.Added);
                if (changed != null && added != null && added.SourceHash == changed.BaseHash)
                {
                    changed.Kind = MergeItemKind.Deleted;
                    added.SourceHash = changed.DestinationHash;
                }
            }

            foreach (KeyValuePair<string, string> move in destinationMoves)
            {
                if (!sourceMoves.ContainsKey(move.Key) && baseTree.ContainsKey(move.Key) &&
                    !sourceTree.ContainsKey(move.Key))
                    result.Add(new MergeItem
                    {
                        Path = move.Value,
                        Kind = MergeItemKind.MoveDelete,
                        BaseHash = GetFileHash(baseTree, move.Key),
                        DestinationHash = GetFileHash(destinationTree, move.Value),
                        BasePath = move.Key
                    });

                MarkMovedOnto(result, move.Value, MergeItemKind.AddMove);

                MergeItem changed = result.Find(i => i.Path == move.Key && i.Kind == MergeItemKind.ChangedDeleted);
                if (changed != null && GetFileHash(destinationTree, move.Value) == changed.BaseHash)
                {
                    changed.Path = move.Value;
                    changed.Kind = MergeItemKind.Changed;
                    changed.DestinationHash = changed.BaseHash;
                }
            }

            result.Sort((a, b) => string.CompareOrdinal(a.Path, b.Path));
            return result;
        }

        static void MarkMovedOnto(List<MergeItem> items, string path, MergeItemKind kind)
        {
            MergeItem item = items.Find(i => i.Path == path && i.Kind == MergeItemKind.AddedInBoth);
            if (item != null)
                item.Kind = kind;
        }

        /// <summary>
        /// The moves the changesets after the ancestor up to the tip made, following parents:
        /// each item's path in the ancestor -> its path at the tip.
        /// </summary>
        public static Dictionary<string, string> GetMoves(RepositoryData data, long ancestorId, long tipId)
        {
            List<long> changesets = new List<long>();
            ChangesetInfo changeset = data.Changesets.Find(c => c.ChangesetId == tipId);
            while (changeset != null && changeset.ChangesetId > ancestorId)
            {
                changesets.Insert(0, changeset.ChangesetId);
                changeset = data.Changesets.Find(c => c.ChangesetId == changeset.ParentId);
            }

            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (long id in changesets)
            {
                Dictionary<string, string> moves;
                if (!data.Moves.TryGetValue(id, out moves))
                    continue;

                foreach (KeyValuePair<string, string> move in moves)
                {
                    string original = result.FirstOrDefault(m => m.Value == move.Key).Key ?? move.Key;
                    result[original] = move.Value;
                }
            }

            foreach (string path in result.Where(m => m.Key == m.Value).Select(m => m.Key).ToList())
                result.Remove(path);
            return result;
        }

        public static SortedDictionary<string, string> GetTree(RepositoryData data, long changesetId)
        {
            SortedDictionary<string, string> tree;
            if (!data.Trees.TryGetValue(changesetId, out tree))
                return new SortedDictionary<string, string>(StringComparer.Ordinal);
            return tree;
        }

        static HashSet<long> GetAncestors(RepositoryData data, long changesetId)
        {
            HashSet<long> result = new HashSet<long>();
            Queue<long> pending = new Queue<long>();
            pending.Enqueue(changesetId);

            while (pending.Count > 0)
            {
                long id = pending.Dequeue();
                if (id < 0 || !result.Add(id))
                    continue;

                ChangesetInfo changeset = data.Changesets.Find(c => c.ChangesetId == id);
                if (changeset != null)
                    pending.Enqueue(changeset.ParentId);

                foreach (MergeLinkData link in data.MergeLinks)
                {
                    if (link.DestinationChangesetId == id &&
                        (link.Type == null || link.Type == MERGE_LINK))
                        pending.Enqueue(link.SourceChangesetId);
                }
            }
            return result;
        }

        /// <summary>
        /// Merges a changeset into a branch on the server, with no workspace: the branch gets a
        /// new changeset with the source's changes and a merge link from the source. A merge with
        /// conflicts must be done in a workspace, and one with nothing to bring is refused.
        /// </summary>
        public static ChangesetInfo MergeTo(
            RepositorySpec repSpec, long sourceId, string destinationBranchName, string comment)
        {
            string owner = ClientConfiguration.GetUser();

            return Store.Update(repSpec, data =>
            {
                BranchInfo branch = Repository.GetBranch(data, destinationBranchName);
                long ancestorId = FindCommonAncestor(data, sourceId, branch.Changeset);

                if (ancestorId == sourceId)
                    throw new CmClientException(
                        "The changeset {0} is already merged into {1}.", sourceId, branch.Name);

                SortedDictionary<string, string> sourceTree = GetTree(data, sourceId);
                SortedDictionary<string, string> tree = new SortedDictionary<string, string>(
                    GetTree(data, branch.Changeset), StringComparer.Ordinal);

                foreach (MergeItem item in Calculate(GetTree(data, ancestorId), sourceTree, tree))
                {
                    switch (item.Kind)
                    {
                        case MergeItemKind.Added:
                        case MergeItemKind.Changed:
                            tree[item.Path] = item.SourceHash;
                            AddParentDirectories(sourceTree, tree, item.Path);
                            break;
                        case MergeItemKind.Deleted:
                            tree.Remove(item.Path);
                            break;
                        default:
                            throw new CmClientException(
                                "The merge into {0} has conflicts in {1}: merge it in a workspace.",
                                branch.Name, item.Path);
                    }
                }

                ChangesetInfo changeset = new ChangesetInfo
                {
                    Id = data.NewObjectId(),
                    GUID = Guid.NewGuid(),
                    ChangesetId = data.NextChangesetId++,
                    BranchId = branch.Id,
                    BranchName = branch.Name,
                    ParentId = branch.Changeset,
                    Comment = comment ?? string.Empty,
                    Owner = new SEID(owner),
                    UtcTimeStamp = DateTime.UtcNow,
                    RepId = data.Info.Id
                };

                data.Changesets.Add(changeset);
                data.Trees[changeset.ChangesetId] = tree;
                branch.Changeset = changeset.ChangesetId;
                data.MergeLinks.Add(new MergeLinkData
                {
                    SourceChangesetId = sourceId,
                    DestinationChangesetId = changeset.ChangesetId,
                    Type = MERGE_LINK
                });
                Reviews.MarkMerged(data, changeset, sourceId);

                return changeset;
            });
        }

        static void AddParentDirectories(
            IDictionary<string, string> sourceTree, IDictionary<string, string> tree, string path)
        {
            for (int i = path.LastIndexOf('/'); i > 0; i = path.LastIndexOf('/', i - 1))
            {
                string parent = path.Substring(0, i);
                string hash;

                if (!tree.ContainsKey(parent) && sourceTree.TryGetValue(parent, out hash))
                    tree[parent] = hash;
            }
        }

        static string GetFileHash(IDictionary<string, string> tree, string path)
        {
            string hash;
            if (!tree.TryGetValue(path, out hash) || hash.Length == 0 || hash == Workspaces.DELETED)
                return null;
            return hash;
        }
    }
}
