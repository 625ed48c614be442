/*
 * Parameterless callback notified when the task selection changes.
 */
namespace PlasticAvalonia.WorkspaceWindow.IssueTrackers
{
    interface ITaskSelectionChangesListener
    {
        void TasksSelectionDidChange();
    }
}
