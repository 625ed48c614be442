// Stand-in for the GUI library's updater of the notice telling the workspace's mode (handed on to operations that change it).
namespace PlasticGui.WorkspaceWindow
{
    public interface IWorkspaceModeNotificationUpdater
    {
    }
}
