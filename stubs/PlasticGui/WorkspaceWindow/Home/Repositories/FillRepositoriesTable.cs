// Stand-in for the GUI library's list of the repositories of a server: read in the background
// from where the repositories come from, shown in a table through its text filter, the server
// kept as the last one used when asked.
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public interface IRepositoriesProvider
    {
        List<RepositoryInfo> GetRepositories(string server);
    }

    public class LocalRepositoriesProvider : IRepositoriesProvider
    {
        public List<RepositoryInfo> GetRepositories(string server)
        {
            return StandInServer.Store.GetRepositories(server);
        }
    }

    public class FillRepositoriesTable
    {
        public interface IGetFilterText
        {
            string Get();
        }

        public class SaveLastUsedServer
        {
            public bool Save { get; private set; }

            public SaveLastUsedServer(bool bSave)
            {
                Save = bSave;
            }
        }

        public FillRepositoriesTable(IRepositoriesProvider repositoriesProvider)
        {
            mRepositoriesProvider = repositoriesProvider;
        }

        /// <summary>
        /// A failure is shown through the message UI when there is one, else in the progress area.
        /// </summary>
        public void FillTable(
            IPlasticTable<RepositoryInfo> table,
            List<RepositoryInfo> repositoriesToSelect,
            IProgressControls progressControls,
            IRefreshableView viewToRefresh,
            SaveLastUsedServer saveLastUsedServer,
            GuiMessage.IGuiMessage guiMessage,
            IPlasticTable<RepositoryInfo> secondaryTable,
            List<RepositoryInfo> secondaryRepositoriesToSelect,
            IGetFilterText getFilterText,
            string server,
            bool bShowProgressInTable,
            bool bIsCloudServer,
            bool bShowErrorInDialog)
        {
            progressControls.ShowProgress(string.Empty);

            List<RepositoryInfo> repositories = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    repositories = mRepositoriesProvider.GetRepositories(server);

                    if (saveLastUsedServer != null && saveLastUsedServer.Save)
                    {
                        PlasticGuiConfig.Get().Configuration.LastUsedRepServer = server;
                        PlasticGuiConfig.Get().Save();
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        table.FillEntriesAndSelectRows(new List<RepositoryInfo>(), null, null);

                        if (bShowErrorInDialog && guiMessage != null)
                        {
                            guiMessage.ShowMessage(null, waiter.Exception.Message, GuiMessage.GuiMessageType.Critical);
                            return;
                        }

                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    table.FillEntriesAndSelectRows(
                        repositories, repositoriesToSelect, getFilterText.Get());

                    if (viewToRefresh != null)
                        viewToRefresh.Refresh();
                });
        }

        readonly IRepositoriesProvider mRepositoriesProvider;
    }
}
