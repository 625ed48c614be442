// Stands in for the GUI library's summary of the merge view's selection.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public class SelectedMergeChangesGroupInfo
    {
        public int SelectedCount { get; set; }
        public int FileConflictsCount { get; set; }
        public int DirectoryConflictsCount { get; set; }

        /// <summary>
        /// The single selected entry; null when there are several or none.
        /// </summary>
        public MergeChangeInfo SelectedConflict { get; set; }

        public string DiffSourceWithDestinationMenuItemText { get; set; }
    }
}
