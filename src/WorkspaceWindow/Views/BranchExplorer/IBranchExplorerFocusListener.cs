/*
 * Declares a callback that receives the branch explorer object whose focus changed.
 */
using Codice.Client.BaseCommands.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    public interface IBranchExplorerFocusListener
    {
        void OnFocusChanged(ObjectDrawInfo objecDrawInfo);
    }
}
