// Stands in for the GUI library's merge view captions.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeViewTexts
    {
        public static string GetMergeAlreadyProcessedMessage()
        {
            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeAlreadyProcessedMessage);
        }

        /// <summary>
        /// With conflicts left the button goes on to solve them; without, it applies the
        /// changes (checks them in, for a merge to a branch).
        /// </summary>
        public static string GetProcessMergesButtonText(
            bool hasFileConflicts, bool isIncomingMerge, bool isMergeTo)
        {
            if (hasFileConflicts)
                return PlasticLocalization.GetString(PlasticLocalization.Name.SolveConflictsButton);
            if (isMergeTo)
                return PlasticLocalization.GetString(PlasticLocalization.Name.MergeButton);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ApplySelectedMergesButton);
        }

        public static bool IsMergeAlreadyProcessedMessage(string message)
        {
            return message == GetMergeAlreadyProcessedMessage();
        }

        public static string GetDirectoryConflictsUnsolvedCaption(int conflictsCount)
        {
            return PlasticLocalization.GetString(conflictsCount == 1 ?
                PlasticLocalization.Name.MergeDirectoryConflictCaption :
                PlasticLocalization.Name.MergeDirectoryConflictsCaption);
        }

        /// <summary>
        /// In an incoming merge the conflicts are with the workspace's own changes.
        /// </summary>
        public static string GetFileConflictsCaption(int conflictsCount, bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(PlasticLocalization.Name.MergeIncomingFileConflictsCaption);

            return PlasticLocalization.GetString(conflictsCount == 1 ?
                PlasticLocalization.Name.MergeFileConflictCaption :
                PlasticLocalization.Name.MergeFileConflictsCaption);
        }

        public static string GetChangesToApplyCaption(MergeChangesTreeParser.ChangesToApplySummary summary)
        {
            if (summary.Added + summary.Changed + summary.Deleted == 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.MergeNoChangesToApplyCaption);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeChangesToApplyCaption,
                summary.Added, summary.Changed, summary.Deleted);
        }

        /// <summary>
        /// Merging to a branch without a workspace keeps the destination, not the workspace; an
        /// incoming merge keeps your own changes.
        /// </summary>
        public static string GetMergeKeepingSourceChangesMenuItemText(bool isIncomingMerge, bool isMergeTo)
        {
            return PlasticLocalization.GetString(isIncomingMerge ?
                PlasticLocalization.Name.MergeKeepingIncomingChangesMenuItem :
                PlasticLocalization.Name.MergeKeepingSourceChangesMenuItem);
        }

        public static string GetMergeKeepingWorkspaceChangesMenuItemText(bool isIncomingMerge, bool isMergeTo)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(PlasticLocalization.Name.MergeKeepingYourChangesMenuItem);

            return PlasticLocalization.GetString(isMergeTo ?
                PlasticLocalization.Name.MergeKeepingDestinationChangesMenuItem :
                PlasticLocalization.Name.MergeKeepingWorkspaceChangesMenuItem);
        }

        public static string GetDiffSourceWithAncestorMenuItemText(bool isIncomingMerge)
        {
            return PlasticLocalization.GetString(isIncomingMerge ?
                PlasticLocalization.Name.MergeDiffIncomingWithAncestorMenu :
                PlasticLocalization.Name.MergeDiffSourceWithAncestorMenu);
        }
    }
}
