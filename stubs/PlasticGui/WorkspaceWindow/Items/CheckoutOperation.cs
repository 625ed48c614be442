// Stand-in for the GUI library's checkout and undo checkout of workspace items, kept in the
// stand-in server's workspace metadata.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class CheckoutOperation
    {
        public static void Checkout(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            List<string> paths,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            Action checkoutOperationEnd,
            WorkspaceInfo wkInfo)
        {
            ItemOperationRunner.Run(
                workspaceWindow, itemsView, progressControls,
                () => Workspaces.Checkout(wkInfo, paths),
                paths, pendingChangesUpdater, checkoutOperationEnd);
        }
    }

    public static class UndoCheckoutOperation
    {
        // Each checked-out file gets its loaded content back; the call carries no workspace, so it
        // is the one holding the paths.
        public static void Run(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            List<string> paths,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            Action afterOperationDelegate)
        {
            ItemOperationRunner.Run(
                workspaceWindow, itemsView, progressControls,
                () => Workspaces.Undo(Workspaces.FindFromPath(paths[0]), paths),
                paths, pendingChangesUpdater, afterOperationDelegate);
        }
    }
}
