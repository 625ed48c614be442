// Stands in for the GUI library's merge categories: directory conflicts, file conflicts and the changes to apply by kind.
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeChangesCategory : IPlasticTreeNode
    {
        public enum Type
        {
            DirectoryConflicts,
            FileConflicts,
            NewCheckedIn,
            DeletedCheckedIn,
            MovedCheckedIn,
            ModifiedCheckedIn,
            Xlink,
            Other,
            DirectoryConflict = DirectoryConflicts
        }

        public Type CategoryType { get; private set; }
        public List<MergeChangeInfo> Changes { get { return mChanges; } }

        /// <summary>
        /// The merge's solved file conflicts, when the category belongs to a calculated merge.
        /// </summary>
        public MergeSolvedFileConflicts SolvedFileConflicts { get; private set; }

        public MergeChangesCategory(Type categoryType)
            : this(categoryType, null)
        {
        }

        public MergeChangesCategory(Type categoryType, MergeSolvedFileConflicts solvedFileConflicts)
        {
            CategoryType = categoryType;
            SolvedFileConflicts = solvedFileConflicts;
        }

        public int GetChildrenCount()
        {
            return mChanges.Count;
        }

        public string GetHeaderText()
        {
            return string.Format("{0} ({1})", GetName(CategoryType), mChanges.Count);
        }

        public object GetKey()
        {
            return CategoryType;
        }

        List<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return new List<IPlasticTreeNode>(mChanges);
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        static string GetName(Type type)
        {
            switch (type)
            {
                case Type.DirectoryConflicts:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MergeDirectoryConflictsCaption);
                case Type.FileConflicts:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MergeFileConflictsCaption);
                case Type.NewCheckedIn:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffAddedItem);
                case Type.DeletedCheckedIn:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffDeletedItem);
                case Type.MovedCheckedIn:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MovedItem);
                case Type.ModifiedCheckedIn:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangedItem);
                default:
                    return type.ToString();
            }
        }

        readonly List<MergeChangeInfo> mChanges = new List<MergeChangeInfo>();
    }
}
