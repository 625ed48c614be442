// Stands in for the GUI library's find-in-files hit handed to the listener when a result is chosen.
namespace PlasticGui.WorkspaceWindow.FindInFiles
{
    public class FindInFileResult
    {
    }
}
