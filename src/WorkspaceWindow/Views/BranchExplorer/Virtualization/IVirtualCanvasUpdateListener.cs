/*
 * Parameterless callback for a delayed update of the virtual canvas.
 */
namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    public interface IVirtualCanvasUpdateListener
    {
        void OnDelayedCanvasUpdate();
    }
}
