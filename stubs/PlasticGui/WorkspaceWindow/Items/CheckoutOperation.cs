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

        /// <summary>
        /// The rule the user gives is kept in the repository, and the file is checked out and
        /// locked for the user.
        /// </summary>
        public static void AddLockRuleAndCheckout(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            LockRules.IGetLockRuleData getLockRuleData,
            Codice.Client.Common.GuiMessage.IGuiMessage guiMessage,
            string path,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater)
        {
            if (path == null)
                return;

            LockRules.LockRuleData lockRuleData = getLockRuleData.GetLockRuleData(path);

            if (lockRuleData == null || !lockRuleData.Result)
                return;

            RepositorySpec repSpec = Workspaces.GetRepositorySpec(wkInfo);
            string cmPath = Workspaces.ToWorkspacePath(wkInfo.ClientPath, path);
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);

            ItemOperationRunner.Run(
                workspaceWindow, itemsView, progressControls,
                () =>
                {
                    Store.Update(repSpec, data =>
                    {
                        if (!data.LockRules.Contains(lockRuleData.Rule))
                            data.LockRules.Add(lockRuleData.Rule);

                        if (data.Locks.Exists(l => l.Path == cmPath))
                            throw new Codice.Client.Common.CmClientException("{0} is locked already.", cmPath);

                        data.Locks.Add(new LockData
                        {
                            Path = cmPath,
                            Owner = ClientConfiguration.GetUser(),
                            BranchName = metadata.BranchName,
                            WorkspaceName = wkInfo.Name,
                            Date = DateTime.Now
                        });
                        return true;
                    });

                    Workspaces.Checkout(wkInfo, new[] { path });
                },
                new List<string> { path }, pendingChangesUpdater, null);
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
