// Stand-in for the GUI library's interface of the merge view as the merge view logic drives it and the view switcher hands it out.
using Codice.Client.BaseCommands.Merge;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public interface IMergeView
    {
        void UpdateTitle(string title);
        void UpdateData(
            MergeChangesTree mergeChangesTree,
            ExplainMergeData explainMergeData,
            MergeSolvedFileConflicts solvedFileConflicts,
            bool isIncomingMerge,
            bool isMergeTo,
            bool mergeHasFinished);
        void ShowMessage(string title, string message, bool isErrorMessage);
        string GetComments(out bool bCancel);
        ObjectInfo GetObjectInfo();
        void UpdateSolvedDirectoryConflicts();
        void UpdateSolvedFileConflicts(MergeSolvedFileConflicts solvedFileConflicts);
        void DisableProcessMergesButton();
        void ShowCancelButton();
        void HideCancelButton();
        void EnableResolveDirectoryConflictsControls();
        void DisableResolveDirectoryConflictsControls();
    }
}
