// Stands in for the GUI library's shelved changes updater: what is told that the shelved changes may have changed.
namespace PlasticGui.WorkspaceWindow
{
    public interface IShelvedChangesUpdater
    {
        void Update(System.DateTime lastUpdateTime);
    }
}
