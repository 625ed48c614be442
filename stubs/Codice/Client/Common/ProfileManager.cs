// Stand-in for the client library's connection profiles: one per server of the stand-in (the
// current user on that server).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Codice.Client.Common
{
    public class ServerProfile
    {
        public string Name { get; set; }
        public string Server { get; set; }

        // Cloud servers are named after their organization: "org@cloud".
        public bool IsCloud()
        {
            return Server != null && Server.EndsWith("@cloud");
        }
    }

    public class ProfileManager
    {
        public List<string> GetProfileServers()
        {
            string dir = StandInServer.Store.GetServersDirectory();

            if (!Directory.Exists(dir))
                return new List<string>();

            return Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(s => s).ToList();
        }

        public ServerProfile GetProfileForServer(string server)
        {
            if (string.IsNullOrEmpty(server) || !StandInServer.Store.ServerExists(server))
                return null;

            return new ServerProfile
            {
                Name = StandInServer.ClientConfiguration.GetUser() + "@" + server,
                Server = server
            };
        }
    }
}
