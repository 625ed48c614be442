// Stand-in for the client library's connection profiles: the servers the user has set up, here the
// one client.conf names.
using System.Collections.Generic;

namespace Codice.Client.Common
{
    public class ProfileManager
    {
        public List<string> GetProfileServers()
        {
            List<string> result = new List<string>();

            if (StandInServer.ClientConfiguration.IsConfigured())
                result.Add(StandInServer.ClientConfiguration.GetServer());

            return result;
        }
    }
}
