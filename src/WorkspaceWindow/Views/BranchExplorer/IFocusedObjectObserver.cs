/*
 * Declares an observer told of the focused branch explorer object after a delay.
 */
using Codice.Client.BaseCommands.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    internal interface IFocusedObjectObserver
    {
        void DelayedFocusedObjectChanged(ObjectDrawInfo focusedObject);
    }
}
