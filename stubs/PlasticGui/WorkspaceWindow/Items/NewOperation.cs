// Stand-in for the GUI library's new file and new folder of the workspace explorer: an unused
// name proposed under a folder, and the private item made on disk.
using System;
using System.Collections.Generic;
using System.IO;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class NewOperation
    {
        // "name", then "name 1", "name 2"... until nothing by that name is in the folder.
        public static string GetAvailableName(string parentDirectory, string baseName, bool bIsDirectory)
        {
            string extension = bIsDirectory ? string.Empty : Path.GetExtension(baseName);
            string name = bIsDirectory ? baseName : Path.GetFileNameWithoutExtension(baseName);

            string candidate = baseName;

            for (int i = 1; Exists(Path.Combine(parentDirectory, candidate)); i++)
                candidate = string.Format("{0} {1}{2}", name, i, extension);

            return candidate;
        }

        public static void NewFile(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            string newPath,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            Create(workspaceWindow, itemsView, newPath, pendingChangesUpdater,
                () => File.WriteAllBytes(newPath, Array.Empty<byte>()));
        }

        public static void NewDirectory(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            string newPath,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            Create(workspaceWindow, itemsView, newPath, pendingChangesUpdater,
                () => Directory.CreateDirectory(newPath));
        }

        // A cancelled name dialog hands no path.
        static void Create(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            string newPath,
            IPendingChangesUpdater pendingChangesUpdater,
            Action create)
        {
            if (string.IsNullOrEmpty(newPath))
                return;

            ItemOperationRunner.Run(
                workspaceWindow, itemsView, null,
                () =>
                {
                    if (Exists(newPath))
                        throw new IOException(string.Format("'{0}' already exists.", newPath));

                    create();
                },
                new List<string> { newPath }, pendingChangesUpdater, null);
        }

        static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }
    }
}
