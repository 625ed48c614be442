// Stands in for the GUI library's merge tree counts: conflicts, unsolved conflicts and the changes to apply.
using Codice.Client.BaseCommands.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeChangesTreeParser
    {
        public class ChangesToApplySummary
        {
            public int Added { get; set; }
            public int Changed { get; set; }
            public int Deleted { get; set; }
        }

        public static bool HasFileConflicts(MergeChangesTree tree)
        {
            return tree != null && GetFileConflictsCount(tree) > 0;
        }

        public static bool HasDirectoryConflictsCategory(MergeChangesTree tree)
        {
            return tree.GetCategory(MergeChangesCategory.Type.DirectoryConflicts) != null;
        }

        public static int GetDirectoryConflictsCount(MergeChangesTree tree)
        {
            return Count(tree, MergeChangesCategory.Type.DirectoryConflicts);
        }

        public static int GetUnsolvedDirectoryConflictsCount(MergeChangesTree tree)
        {
            MergeChangesCategory category = tree.GetCategory(MergeChangesCategory.Type.DirectoryConflicts);
            return category == null ? 0 :
                category.Changes.FindAll(c => !c.DirectoryConflict.IsResolved()).Count;
        }

        public static int GetFileConflictsCount(MergeChangesTree tree)
        {
            return Count(tree, MergeChangesCategory.Type.FileConflicts);
        }

        public static int GetUnsolvedFileConflictsCount(
            MergeChangesTree tree, MergeSolvedFileConflicts solvedFileConflicts)
        {
            MergeChangesCategory category = tree.GetCategory(MergeChangesCategory.Type.FileConflicts);
            if (category == null)
                return 0;

            return category.Changes.FindAll(c =>
                solvedFileConflicts == null || !solvedFileConflicts.IsSolved(c.GetPath())).Count;
        }

        public static ChangesToApplySummary GetChangesToApplySummary(MergeChangesTree tree)
        {
            return new ChangesToApplySummary
            {
                Added = Count(tree, MergeChangesCategory.Type.NewCheckedIn),
                Changed = Count(tree, MergeChangesCategory.Type.ModifiedCheckedIn),
                Deleted = Count(tree, MergeChangesCategory.Type.DeletedCheckedIn)
            };
        }

        static int Count(MergeChangesTree tree, MergeChangesCategory.Type type)
        {
            MergeChangesCategory category = tree.GetCategory(type);
            return category == null ? 0 : category.GetChildrenCount();
        }
    }
}
