using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    /// <summary>
    /// What the annotate context menu asks of its view, for the line under the pointer.
    /// </summary>
    internal interface IAnnotateViewMenuOperations
    {
        void DiffBranch(IRefreshView refreshView);
        void DiffChangeset(IRefreshView refreshView);
        void AnnotateParentRevision();
        void AnnotateParentChangeset();
        void ShowSemanticHistory();
    }
}
