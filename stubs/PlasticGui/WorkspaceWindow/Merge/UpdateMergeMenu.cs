// Stands in for the GUI library's merge view menu rules: which operations the selection allows.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class UpdateMergeMenu
    {
        /// <summary>
        /// Merging takes file conflicts only; diffs, history and annotate one file conflict;
        /// copying a path any single entry.
        /// </summary>
        public static MergeMenuOperations GetAvailableMenuOperations(SelectedMergeChangesGroupInfo info)
        {
            MergeMenuOperations result = MergeMenuOperations.None;
            bool onlyFileConflicts = info.SelectedCount > 0 && info.FileConflictsCount == info.SelectedCount;

            if (onlyFileConflicts)
                result |= MergeMenuOperations.SelectMerge |
                    MergeMenuOperations.MergeKeepingSourceChanges |
                    MergeMenuOperations.MergeKeepingWorkspaceChanges;

            if (onlyFileConflicts && info.SelectedCount == 1)
                result |= MergeMenuOperations.DiffWithDestination |
                    MergeMenuOperations.DiffDestinationWithAncestor |
                    MergeMenuOperations.DiffSourceWithAncestor |
                    MergeMenuOperations.History |
                    MergeMenuOperations.Annotate;

            if (info.SelectedCount == 1)
                result |= MergeMenuOperations.CopyFilePath;

            return result;
        }
    }
}
