// Stands in for the GUI library's incoming changes updater: what is told that the incoming changes may have changed.
namespace PlasticGui.WorkspaceWindow
{
    public interface IIncomingChangesUpdater
    {
        void Update(System.DateTime lastUpdateTime);
    }
}
