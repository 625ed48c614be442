// Stands in for the GUI library's open submenu: what a view does for each entry and which entries a selection allows.
using System;

using PlasticGui.WorkspaceWindow.BrowseRepository;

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

    }
}
