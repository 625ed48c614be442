// Stands in for the GUI library's merge categories: directory conflicts, file conflicts and the changes to apply by kind.
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeChangesCategory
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

        public MergeChangesCategory(Type categoryType)
        {
            CategoryType = categoryType;
        }

        public int GetChildrenCount()
        {
            return mChanges.Count;
        }

        readonly List<MergeChangeInfo> mChanges = new List<MergeChangeInfo>();
    }
}
