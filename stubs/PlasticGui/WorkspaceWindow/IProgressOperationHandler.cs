// Stands in for the GUI library's check, before an operation starts, that the workspace window
// is not already running another one (telling the user when it is).
namespace PlasticGui.WorkspaceWindow
{
    public interface IProgressOperationHandler
    {
        bool CheckOperationInProgress();
    }
}
