// Stands in for the GUI library's merge entry: one file of a merge, in its category, with its conflict if it has one.
using Codice.Client.BaseCommands.Merge;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeChangeInfo
    {
        public MergeChangesCategory.Type CategoryType { get; private set; }
        public MergeItem Item { get; private set; }
        public FileConflict FileConflict { get; private set; }
        public DirectoryConflict DirectoryConflict { get; private set; }

        public MergeChangeInfo(MergeChangesCategory.Type categoryType, MergeItem item)
        {
            CategoryType = categoryType;
            Item = item;

            if (categoryType == MergeChangesCategory.Type.FileConflicts)
                FileConflict = new FileConflict(item);
            if (categoryType == MergeChangesCategory.Type.DirectoryConflicts)
                DirectoryConflict = new DirectoryConflict(item);
        }

        public string GetPath()
        {
            return Item.Path;
        }
    }
}
