// Stand-in for the GUI library's contract of a view that follows the workspace's working object
// (branch and changeset) when a switch or an update changes it.
namespace PlasticGui.WorkspaceWindow
{
    public interface IWorkingObjectRefreshableView
    {
        void Refresh(WorkingObjectInfo workingObjectInfo);
    }
}
