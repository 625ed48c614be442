// Stand-in server: the users and groups of a server (kept in its server file) and the
// permissions granted or denied to them on repository objects and paths.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace StandInServer
{
    public static class Security
    {
        // The server's users: the ones it was given and the current one.
        public static List<string> GetUsers(string server)
        {
            List<string> result = Store.LoadServer(server).Users.ToList();
            string current = ClientConfiguration.GetUser();

            if (!result.Contains(current))
                result.Add(current);

            return result;
        }

        public static List<string> GetGroups(string server)
        {
            return Store.LoadServer(server).Groups.Keys.ToList();
        }

        public static List<SecurityMember> GetMembers(string server, string filter, bool bExcludeGroups)
        {
            IEnumerable<SecurityMember> members = GetUsers(server).Select(u => new SecurityMember(u, false));

            if (!bExcludeGroups)
                members = members.Concat(GetGroups(server).Select(g => new SecurityMember(g, true)));

            return members
                .Where(m => string.IsNullOrEmpty(filter) || m.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }
    }
}
