// Stand-in for the GUI library's remembered answer about pending changes on a switch.
namespace PlasticGui.WorkspaceWindow.Open
{
    public enum UserAction
    {
        None,
        Stash
    }
}
