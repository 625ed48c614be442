// Stand-in server: its licence answer. There is no licence here, so the answer is an expired one;
// a server that can't be reached answers nothing.
using System;

using Codice.CM.Common;
using Codice.Client.Common;

namespace StandInServer
{
    public static class License
    {
        public static LicenseData Get(string server)
        {
            if (!Store.ServerExists(server))
                return null;

            return new LicenseData { ExpirationDate = DateTime.MinValue };
        }

        public static void Install(string server, byte[] license)
        {
            throw new CmClientException("The server '{0}' does not accept licenses.", server);
        }

        // The user is an administrator of a server with no permissions set, or with an "admin"
        // grant for the user on the server itself.
        public static bool IsAdmin(string server, string user)
        {
            ServerData data = Store.LoadServer(server);

            if (data.Permissions.Count == 0)
                return true;

            return data.Permissions.Exists(p => p.Object == "repserver"
                && !p.IsGroup && p.User == user && p.Allowed.Contains("admin"));
        }
    }
}
