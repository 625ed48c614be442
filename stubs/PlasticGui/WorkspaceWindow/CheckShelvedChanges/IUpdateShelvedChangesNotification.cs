// Stand-in for the GUI library's shelved changes notice contract: told to show the shelve kept
// for a workspace's branch, or to hide.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CheckShelvedChanges
{
    public interface IUpdateShelvedChangesNotification
    {
        void Show(WorkspaceInfo wkInfo, RepositorySpec repSpec, ChangesetInfo shelveInfo);
        void Hide(WorkspaceInfo wkInfo);
    }
}
