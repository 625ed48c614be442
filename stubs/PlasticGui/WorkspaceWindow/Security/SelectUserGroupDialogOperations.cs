// Stand-in for the GUI library's user and group lookup of the security dialogs, over the
// stand-in server's user and group lists.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Security
{
    public enum EnumSecurityMembers
    {
        Users,
        Groups,
        All
    }

    public static class SelectUserGroupDialogOperations
    {
        public static SecurityMember[] GetSecurityMembers(
            string server, EnumSecurityMembers kind, string filter, bool onlyGroups)
        {
            StandInServer.ServerData data = StandInServer.Store.LoadServer(server);

            List<SecurityMember> result = new List<SecurityMember>();

            if (kind != EnumSecurityMembers.Groups && !onlyGroups)
            {
                IEnumerable<string> users = data.Users
                    .Concat(data.Groups.Values.SelectMany(g => g))
                    .Append(StandInServer.ClientConfiguration.GetUser())
                    .Distinct();
                result.AddRange(users.Select(u => new SecurityMember(u, false)));
            }

            result.AddRange(data.Groups.Keys.Select(g => new SecurityMember(g, true)));

            if (string.IsNullOrEmpty(filter))
                return result.ToArray();

            return result.Where(m => m.Name.IndexOf(
                filter, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }
    }
}
