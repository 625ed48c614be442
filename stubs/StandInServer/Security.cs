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
        // The permissions the server knows, as granted or denied on an object.
        public static readonly string[] PERMISSIONS =
        {
            "read", "checkin", "add", "rm", "change", "merge", "applylabel", "createbranch",
            "createlabel", "rmbranch", "rmlabel", "rmchangeset", "replicate", "chgperm", "admin"
        };

        // The object spec an entry of a repository applies to: br:, lb:, att: or path:.
        public static string GetObjectSpec(RepObjectInfo obj)
        {
            if (obj is BranchInfo)
                return "br:" + ((BranchInfo)obj).Name;

            if (obj is MarkerInfo)
                return "lb:" + ((MarkerInfo)obj).Name;

            if (obj is AttributeInfo)
                return "att:" + ((AttributeInfo)obj).Name;

            return "obj:" + obj.GUID;
        }

        public static List<PermissionData> GetPermissions(RepositorySpec repSpec, string objectSpec)
        {
            return Store.Load(repSpec).Permissions.Where(p => p.Object == objectSpec).ToList();
        }

        public static void SetPermissions(RepositorySpec repSpec, string objectSpec, List<PermissionData> entries)
        {
            Store.Update(repSpec, data =>
            {
                data.Permissions.RemoveAll(p => p.Object == objectSpec);

                foreach (PermissionData entry in entries.Where(e => e.Allowed.Count > 0 || e.Denied.Count > 0))
                {
                    entry.Object = objectSpec;
                    data.Permissions.Add(entry);
                }

                return data.Permissions.Count;
            });
        }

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
