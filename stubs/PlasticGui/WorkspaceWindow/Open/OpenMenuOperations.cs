// Stands in for the GUI library's open submenu: what a view does for each entry and which entries a selection allows.
using System;

using Codice.Client.Commands;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow.Open
{
    public interface IOpenMenuOperations
    {
        void Open();
        void OpenWith();
        void OpenWithCustom(string exePath, string args);
        void OpenInExplorer();
    }

    [Flags]
    public enum OpenMenuOperations
    {
        None = 0,
        Open = 1,
        OpenWith = 2,
        OpenInExplorer = 4
    }

    public static partial class GetOpenMenuOperations
    {
        /// <summary>
        /// Revisions of the repository open as files only; they have no place on the disk to
        /// show.
        /// </summary>
        public static OpenMenuOperations ForBrowseRepositoryView(SelectedBrowseRepositoryGroupInfo info)
        {
            if (info.SelectedCount == 0 || info.SelectedDirectoriesCount > 0)
                return OpenMenuOperations.None;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith;
        }

        /// <summary>
        /// Deleted items are not on disk to open, but their folder can still be shown.
        /// </summary>
        public static OpenMenuOperations ForPendingChangesView(SelectedChangesGroupInfo info)
        {
            if (info.SelectedChanges.Count == 0)
                return OpenMenuOperations.None;

            if (info.SelectedChanges.Exists(c => (c.ChangeTypes & ChangeTypes.Deleted) != 0))
                return OpenMenuOperations.OpenInExplorer;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith |
                OpenMenuOperations.OpenInExplorer;
        }
    }
}
