// Stand-in for the GUI library's add of private items to version control, in the stand-in
// server's workspace metadata; the added items are then shown checked in the pending changes.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items.AddOperation
{
    public interface IShowDynamicPendingChangesView
    {
        void CheckChanges(List<string> changesToCheck);
    }

    public static class AddOperation
    {
        public static void Run(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IProgressControls progressControls,
            IItemsRefreshableView itemsView,
            IShowDynamicPendingChangesView showPendingChangesView,
            List<string> paths,
            bool bRecursive,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            Action afterOperationDelegate)
        {
            List<string> pathsToAdd = bRecursive ? paths : FilesOnly(paths);

            ItemOperationRunner.Run(
                workspaceWindow, itemsView, progressControls,
                () => Workspaces.Add(wkInfo, pathsToAdd),
                paths, pendingChangesUpdater,
                () =>
                {
                    if (showPendingChangesView != null)
                        showPendingChangesView.CheckChanges(paths);

                    if (afterOperationDelegate != null)
                        afterOperationDelegate();
                });
        }

        // Without the recursive flag a selected directory adds nothing under it.
        static List<string> FilesOnly(List<string> paths)
        {
            return paths.FindAll(p => !System.IO.Directory.Exists(p));
        }
    }
}
