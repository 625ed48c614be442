// Stand-in for the GUI library's common run of a workspace item operation: the change on a
// thread-pool thread, then the error shown, or the explorer and the pending changes refreshed.
using System;
using System.Collections.Generic;

using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Items
{
    static class ItemOperationRunner
    {
        internal static void Run(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            Action operation,
            List<string> pathsToSelect,
            IPendingChangesUpdater pendingChangesUpdater,
            Action afterOperationDelegate)
        {
            if (progressControls != null)
                progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    operation();
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (progressControls != null)
                        progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        if (progressControls != null)
                            progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    if (itemsView != null)
                    {
                        if (pathsToSelect == null)
                            itemsView.RefreshAndSelect();
                        else
                            itemsView.RefreshAndSelect(pathsToSelect);
                    }

                    if (pendingChangesUpdater != null)
                        pendingChangesUpdater.Update(DateTime.Now);

                    if (workspaceWindow != null)
                        workspaceWindow.RefreshView(ViewType.PendingChangesView);

                    if (afterOperationDelegate != null)
                        afterOperationDelegate();
                });
        }
    }
}
