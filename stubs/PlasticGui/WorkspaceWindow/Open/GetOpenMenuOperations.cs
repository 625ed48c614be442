// Stands in for the GUI library's open menu of the workspace explorer and the pending changes
// view: files on disk open (with their program or another), anything shows in the file manager.
using System.IO;
using System.Linq;

using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow.Open
{
    public static partial class GetOpenMenuOperations
    {
        public static OpenMenuOperations ForItemsView(SelectedPathsGroupInfo info)
        {
            if (info.SelectedCount == 0)
                return OpenMenuOperations.None;

            if (info.DirectoriesCount > 0)
                return OpenMenuOperations.OpenInExplorer;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith |
                OpenMenuOperations.OpenInExplorer;
        }

        public static OpenMenuOperations ForPendingChangesView(SelectedChangesGroupInfo info)
        {
            if (info.SelectedChanges.Count == 0)
                return OpenMenuOperations.None;

            if (!info.SelectedChanges.All(c => File.Exists(c.Path)))
                return OpenMenuOperations.OpenInExplorer;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith |
                OpenMenuOperations.OpenInExplorer;
        }
    }
}
