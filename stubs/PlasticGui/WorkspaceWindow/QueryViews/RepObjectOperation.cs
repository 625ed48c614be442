// Stand-in for the GUI library's way of running an operation on repository objects: the work on
// a waiter thread with the view's progress shown, then the error or the follow-up on the UI thread.
using System;

using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    internal static class RepObjectOperation
    {
        internal static void Run(
            IProgressControls progressControls,
            PlasticLocalization.Name progressMessage,
            Action operation,
            Action afterOperation)
        {
            if (progressControls != null)
                progressControls.ShowProgress(PlasticLocalization.GetString(progressMessage));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate { operation(); },
                /*afterOperationDelegate*/ delegate
                {
                    if (progressControls != null)
                        progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    afterOperation();
                });
        }
    }
}
