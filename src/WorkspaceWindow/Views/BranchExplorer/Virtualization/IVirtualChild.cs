/*
 * Item with a Rect Bounds and a Visual control, built by CreateVisual and released by
 * DisposeVisual.
 */
using Avalonia;
using Avalonia.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    public interface IVirtualChild
    {
        Control CreateVisual();
        void DisposeVisual();

        Rect Bounds { get; }
        Control Visual { get; }
    }
}
