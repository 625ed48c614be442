// Stand-in for the GUI library's list of servers the user can pick: the servers of the profiles,
// the ones the stand-in holds, and the extra ones the caller names, without repeats.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;

namespace PlasticGui.WorkspaceWindow.Servers
{
    public static class KnownServersListOperations
    {
        public interface IKnownServersList
        {
            void FillValues(List<string> values);
        }

        public static void GetCombinedServers(
            bool bIncludeProfileServers,
            List<string> extraServers,
            IProgressControls progressControls,
            IKnownServersList knownServersList,
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        {
            progressControls.ShowProgress(string.Empty);

            List<string> result = new List<string>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    if (bIncludeProfileServers)
                        result.AddRange(profileManager.GetProfileServers());

                    string serversDirectory = StandInServer.Store.GetServersDirectory();
                    if (Directory.Exists(serversDirectory))
                        result.AddRange(Directory.GetDirectories(serversDirectory).Select(Path.GetFileName));

                    result.AddRange(extraServers);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    knownServersList.FillValues(
                        result.Distinct(StringComparer.OrdinalIgnoreCase).ToList());
                });
        }
    }
}
