// Stand-in for the GUI library's delete of workspace items: private items leave the disk, added
// ones are undone first, and controlled ones are deleted as pending changes to check in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class DeleteOperation
    {
        public static void Delete(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            WorkspaceInfo wkInfo,
            List<string> privatePathsToDelete,
            List<string> privateFilesToUndo,
            List<string> controlledPathsToDelete,
            List<string> pathsToSelect,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            Action afterOperationDelegate)
        {
            ItemOperationRunner.Run(
                workspaceWindow, itemsView, progressControls,
                () =>
                {
                    if (privateFilesToUndo.Count > 0)
                        Workspaces.Undo(wkInfo, privateFilesToUndo);

                    foreach (string path in privatePathsToDelete)
                        DeleteFromDisk(path);

                    foreach (string path in privateFilesToUndo)
                        DeleteFromDisk(path);

                    foreach (string path in controlledPathsToDelete)
                        DeleteFromDisk(path);
                },
                pathsToSelect, pendingChangesUpdater, afterOperationDelegate);
        }

        /// <summary>
        /// From the pending changes view: the paths with changes are undone before they leave the
        /// disk, the rest (private) just leave it.
        /// </summary>
        public static void Delete(
            IWorkspaceWindow workspaceWindow,
            IProgressControls progressControls,
            WorkspaceInfo wkInfo,
            List<string> paths,
            List<string> changedPaths,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            Action afterOperationDelegate)
        {
            Delete(
                workspaceWindow, null, progressControls, wkInfo,
                paths.Except(changedPaths).ToList(), changedPaths, new List<string>(), null,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                afterOperationDelegate);
        }

        static void DeleteFromDisk(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else if (File.Exists(path))
                File.Delete(path);
        }
    }
}
