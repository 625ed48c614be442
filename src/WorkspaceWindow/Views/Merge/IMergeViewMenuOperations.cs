using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    /// <summary>
    /// What the merge view's menus ask the view to do with its selection.
    /// </summary>
    internal interface IMergeViewMenuOperations
    {
        SelectedMergeChangesGroupInfo GetSelectedMergeChangesGroupInfo();
        void MergeContributors();
        void MergeKeepingSourceChanges();
        void MergeKeepingWorkspaceChanges();
        void DiffSourceWithDestination();
        void DiffDestinationWithAncestor();
        void DiffSourceWithAncestor();
        void OpenDstRevision();
        void OpenSrcRevision();
        void CopyFilePath(bool relativePath);
        void ShowHistory();
        void ShowAnnotate();
    }
}
