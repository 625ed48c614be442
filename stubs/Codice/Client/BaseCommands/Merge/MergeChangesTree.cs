// Stands in for the client library's merge tree: the entries of a merge grouped in categories, conflicts first.
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Mount;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Merge;
using StandInServer;

namespace Codice.Client.BaseCommands.Merge
{
    public class MergeChangesTree : IPlasticTree
    {
        public List<MergeChangesCategory> Categories { get { return mCategories; } }

        /// <summary>
        /// Empty categories are left out.
        /// </summary>
        public MergeChangesTree(IEnumerable<MergeItem> items)
            : this(items, null, null, null, null)
        {
        }

        /// <summary>
        /// With a repository, each entry gets the revision the merge brings: its content's size
        /// and the changeset's owner, date and comment (the destination's for a file the source
        /// deleted).
        /// </summary>
        public MergeChangesTree(
            IEnumerable<MergeItem> items,
            RepositorySpec repSpec,
            ChangesetInfo ancestor,
            ChangesetInfo source,
            ChangesetInfo destination,
            MergeSolvedFileConflicts solvedFileConflicts = null)
        {
            MountPointWithPath mount = repSpec == null ? null :
                new MountPointWithPath(new MountPoint(repSpec, "/"));

            Dictionary<MergeChangesCategory.Type, MergeChangesCategory> byType =
                new Dictionary<MergeChangesCategory.Type, MergeChangesCategory>();

            foreach (MergeItem item in items)
            {
                MergeChangesCategory.Type type = GetCategoryType(item.Kind);

                MergeChangesCategory category;
                if (!byType.TryGetValue(type, out category))
                {
                    category = new MergeChangesCategory(type, solvedFileConflicts);
                    byType[type] = category;
                }

                if (repSpec == null)
                {
                    category.Changes.Add(new MergeChangeInfo(type, item));
                    continue;
                }

                category.Changes.Add(new MergeChangeInfo(type, item, category, mount,
                    BuildRevision(repSpec, item, source, destination),
                    BuildRevision(repSpec, item.Path, item.BaseHash, ancestor),
                    BuildRevision(repSpec, item.Path, item.SourceHash, source),
                    BuildRevision(repSpec, item.Path, item.DestinationHash, destination)));
            }

            foreach (MergeChangesCategory.Type type in ORDER)
            {
                if (byType.ContainsKey(type))
                    mCategories.Add(byType[type]);
            }
        }

        public MergeChangesCategory GetCategory(MergeChangesCategory.Type type)
        {
            return mCategories.Find(c => c.CategoryType == type);
        }

        public List<string> GetCheckedPaths()
        {
            List<string> result = new List<string>();
            foreach (MergeChangesCategory category in mCategories)
                foreach (MergeChangeInfo change in category.Changes)
                    if (change.IsChecked())
                        result.Add(change.GetPath());
            return result;
        }

        public List<IPlasticTreeNode> GetNodes()
        {
            return new List<IPlasticTreeNode>(mCategories);
        }

        public static int GetSolvedDirectoryConflictsCount(MergeChangesCategory category)
        {
            return category.Changes.FindAll(
                c => c.DirectoryConflict != null && c.DirectoryConflict.IsResolved()).Count;
        }

        static RevisionInfo BuildRevision(
            RepositorySpec repSpec, MergeItem item, ChangesetInfo source, ChangesetInfo destination)
        {
            bool fromSource = item.SourceHash != null;
            return BuildRevision(repSpec, item.Path,
                fromSource ? item.SourceHash : item.DestinationHash,
                fromSource ? source : destination);
        }

        /// <summary>
        /// null where the contributor has no such item.
        /// </summary>
        static RevisionInfo BuildRevision(
            RepositorySpec repSpec, string path, string hash, ChangesetInfo changeset)
        {
            if (hash == null && changeset != null)
                return null;

            byte[] content = hash == null ? new byte[0] : Store.GetBlob(repSpec, hash);

            RevisionInfo result = new RevisionInfo();
            // The content decides the type here, with any zero byte making a revision binary; the
            // client library takes a revision's type from what the server stores for it, not from
            // its bytes.
            result.Type = System.Array.IndexOf(content, (byte)0) >= 0 ?
                EnumRevisionType.enBinaryFile : EnumRevisionType.enTextFile;
            result.ItemId = GetItemId(path);
            result.Hash = hash;
            result.Size = content.Length;
            if (changeset != null)
            {
                result.ChangesetId = changeset.ChangesetId;
                result.Owner = changeset.Owner;
                result.UtcTimeStamp = changeset.UtcTimeStamp;
                result.Comment = changeset.Comment;
            }
            return result;
        }

        /// <summary>
        /// The stand-in server keeps no item identities: a path names the item.
        /// </summary>
        static long GetItemId(string path)
        {
            // An item's id comes from hashing its path, so a file that moves gets a new id; in the
            // client library an item keeps the id the server gave it across moves and renames.
            long result = unchecked((long)14695981039346656037UL);
            foreach (char c in path)
                result = unchecked((result ^ c) * 1099511628211L);
            return result;
        }

        static MergeChangesCategory.Type GetCategoryType(MergeItemKind kind)
        {
            switch (kind)
            {
                case MergeItemKind.Added:
                    return MergeChangesCategory.Type.NewCheckedIn;
                case MergeItemKind.Deleted:
                    return MergeChangesCategory.Type.DeletedCheckedIn;
                case MergeItemKind.Changed:
                    return MergeChangesCategory.Type.ModifiedCheckedIn;
                case MergeItemKind.FileConflict:
                    return MergeChangesCategory.Type.FileConflicts;
                default:
                    return MergeChangesCategory.Type.DirectoryConflicts;
            }
        }

        static readonly MergeChangesCategory.Type[] ORDER = new MergeChangesCategory.Type[] {
            MergeChangesCategory.Type.DirectoryConflicts,
            MergeChangesCategory.Type.FileConflicts,
            MergeChangesCategory.Type.NewCheckedIn,
            MergeChangesCategory.Type.DeletedCheckedIn,
            MergeChangesCategory.Type.ModifiedCheckedIn };

        readonly List<MergeChangesCategory> mCategories = new List<MergeChangesCategory>();
    }
}
