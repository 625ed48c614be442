// Stands in for the client library's merge tree: the entries of a merge grouped in categories, conflicts first.
using System.Collections.Generic;

using PlasticGui.WorkspaceWindow.Merge;
using StandInServer;

namespace Codice.Client.BaseCommands.Merge
{
    public class MergeChangesTree
    {
        public List<MergeChangesCategory> Categories { get { return mCategories; } }

        /// <summary>
        /// Empty categories are left out.
        /// </summary>
        public MergeChangesTree(IEnumerable<MergeItem> items)
        {
            Dictionary<MergeChangesCategory.Type, MergeChangesCategory> byType =
                new Dictionary<MergeChangesCategory.Type, MergeChangesCategory>();

            foreach (MergeItem item in items)
            {
                MergeChangesCategory.Type type = GetCategoryType(item.Kind);

                MergeChangesCategory category;
                if (!byType.TryGetValue(type, out category))
                {
                    category = new MergeChangesCategory(type);
                    byType[type] = category;
                }

                category.Changes.Add(new MergeChangeInfo(type, item));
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
