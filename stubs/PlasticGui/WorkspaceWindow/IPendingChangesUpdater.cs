// Stands in for the GUI library's pending changes updater: what is told that the pending changes may have changed.
namespace PlasticGui.WorkspaceWindow
{
    public interface IPendingChangesUpdater
    {
        void Update(System.DateTime lastUpdateTime);
    }
}
