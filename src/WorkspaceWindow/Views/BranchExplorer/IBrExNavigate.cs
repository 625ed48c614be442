/*
 * Declares a navigation contract that moves the branch explorer view to a virtual shape.
 */
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    internal interface IBrExNavigate
    {
        void NavigateToShape(
            VirtualShape shape,
            bool animate = true);
    }
}
