using PlasticGui.WorkspaceWindow.IssueTrackers;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs
{
    /// <summary>
    /// A tab of the create branch dialog: what the user entered for the new branch.
    /// </summary>
    internal interface ICreateBranchView
    {
        string GetBranchName();
        string GetComments();
        TaskToMarkAsOpenData GetTaskToMarkAsOpenData();
    }
}
