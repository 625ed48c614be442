// Stands in for the GUI library's merge view selection summary: counts of the selected entries and the one selected.
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class GetSelectedMergeChangesGroupInfo
    {
        /// <summary>
        /// In an incoming merge the destination is the workspace, which the diff item names.
        /// </summary>
        public static SelectedMergeChangesGroupInfo For(
            List<MergeChangeInfo> selectedNodes, bool isIncomingMerge)
        {
            SelectedMergeChangesGroupInfo result = new SelectedMergeChangesGroupInfo();
            result.SelectedCount = selectedNodes.Count;
            result.FileConflictsCount = selectedNodes.FindAll(n => n.FileConflict != null).Count;
            result.DirectoryConflictsCount = selectedNodes.FindAll(n => n.DirectoryConflict != null).Count;
            result.SelectedConflict = selectedNodes.Count == 1 ? selectedNodes[0] : null;
            result.DiffSourceWithDestinationMenuItemText = PlasticLocalization.GetString(isIncomingMerge ?
                PlasticLocalization.Name.MergeViewMenuDiffYoursWithIncoming :
                PlasticLocalization.Name.MergeViewMenuDiffSourceWithDestination);
            return result;
        }
    }
}
