/*
 * Callback receiving the Panel of a side view that has been closed.
 */
using Avalonia.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    interface ICloseSideViewListener
    {
        void OnSideViewClosed(Panel view);
    }
}
