// Stands in for the GUI library's origin of an incoming changes view: the workspace or its notification.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public enum ShowIncomingChangesFrom
    {
        Workspace,
        NotificationBar
    }
}
