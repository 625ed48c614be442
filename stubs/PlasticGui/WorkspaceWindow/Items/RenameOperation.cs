// Stand-in for the GUI library's rename of a workspace item: a move within its own folder, kept as
// a pending move for controlled items and a plain rename on disk for private ones.
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class RenameOperation
    {
        public static void Rename(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            bool bIsControlled,
            bool bIsDirectory,
            string path,
            string newName,
            bool bHandleMetaFiles,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater)
        {
            if (string.IsNullOrEmpty(newName))
                return;

            string newPath = Path.Combine(Path.GetDirectoryName(path), newName);

            ItemOperationRunner.Run(
                workspaceWindow, itemsView, progressControls,
                () =>
                {
                    RenameItem(wkInfo, bIsControlled, bIsDirectory, path, newPath);

                    if (bHandleMetaFiles && File.Exists(path + META_EXTENSION))
                        RenameItem(wkInfo, bIsControlled, false,
                            path + META_EXTENSION, newPath + META_EXTENSION);
                },
                new List<string> { newPath }, pendingChangesUpdater, null);
        }

        static void RenameItem(
            WorkspaceInfo wkInfo, bool bIsControlled, bool bIsDirectory, string path, string newPath)
        {
            if (bIsControlled)
            {
                MoveOperation.MoveItem(wkInfo, path, newPath);
                return;
            }

            if (bIsDirectory)
                Directory.Move(path, newPath);
            else
                File.Move(path, newPath);
        }

        const string META_EXTENSION = ".meta";
    }
}
