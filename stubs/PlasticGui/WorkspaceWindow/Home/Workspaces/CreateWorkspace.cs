// Stands in for the GUI library's workspace creation from the home view, on the stand-in server.
using System;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public static class CreateWorkspace
    {
        // A cancelled dialog (Result false) creates nothing; the callback gets the new workspace.
        public static void ForHomeView(
            WorkspaceCreationData data,
            IProgressControls progressControls,
            Action<WorkspaceInfo> afterCreated)
        {
            if (data == null || !data.Result)
                return;

            WorkspaceInfo wkInfo = null;
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreatingWorkspace));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => wkInfo = Plastic.API.CreateWorkspace(
                    data.WorkspaceName, data.WorkspacePath, data.RepSpec),
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    afterCreated?.Invoke(wkInfo);
                });
        }
    }
}
