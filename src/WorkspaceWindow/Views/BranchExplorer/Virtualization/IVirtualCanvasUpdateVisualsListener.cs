/*
 * Notifies a listener after the canvas visuals have been updated.
 */
namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    public interface IVirtualCanvasUpdateVisualsListener
    {
        void OnVisualsUpdated();
    }
}
