// Stands in for the GUI library's register of open diff windows, closed together with their workspace window.
using Avalonia.Controls;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public interface IRegisterDiffWindows
    {
        void RegisterDiffWindow(Window diffWindow);
        void UnregisterDiffWindow(Window diffWindow);
    }
}
