// Stands in for the GUI library's callback of the linked tasks view: open a task outside the client.
namespace PlasticGui.WorkspaceWindow.PendingChanges.IssueTrackers
{
    public interface ITasksViewOperations
    {
        void OpenTaskExternally(string taskId);
    }
}
