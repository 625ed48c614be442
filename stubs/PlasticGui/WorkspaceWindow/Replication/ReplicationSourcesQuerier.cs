// Stand-in for the GUI library's suggestions for a replication: the repository a branch was last
// replicated with, the servers to choose from, and the check of the destination before replicating.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Replication
{
    public class ReplicationSourceInfo
    {
        public string Server { get; set; }
        public string RepositoryName { get; set; }
    }

    public static class ReplicationSourcesQuerier
    {
        public static ReplicationSourceInfo GetLatestReplicationSource(
            RepositorySpec repSpec, BranchInfo branch, ref List<string> suggestedServers)
        {
            suggestedServers = CmConnection.Get().GetProfileManager().GetProfileServers();

            StandInServer.ReplicationSourceData latest = StandInServer.Replication.GetLatestPartner(
                repSpec, branch == null ? (System.Guid?)null : branch.GUID);

            if (latest == null)
                return null;

            if (!suggestedServers.Contains(latest.Server))
                suggestedServers.Add(latest.Server);

            return new ReplicationSourceInfo { Server = latest.Server, RepositoryName = latest.Repository };
        }
    }

    public static class FetchNoDataValidation
    {
        // The destination server must answer before the dialog closes.
        public static void AsyncValidate(
            string server, bool bFetchNoData, IPlasticDialogCloser dialog, IProgressControls progressControls)
        {
            bool bServerExists = false;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    bServerExists = StandInServer.Store.ServerExists(server);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    if (!bServerExists)
                    {
                        progressControls.ShowError(string.Format("Unable to connect to server '{0}'.", server));
                        return;
                    }

                    dialog.CloseDialog();
                });
        }
    }
}
