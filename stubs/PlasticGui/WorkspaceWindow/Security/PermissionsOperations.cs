// Stand-in for the GUI library's access to the permissions of a repository object or path: the
// allowed and denied permissions of each user and group, kept by the stand-in server.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Security
{
    public class PermissionEntry
    {
        public SecurityMember Member { get; set; }
        public List<string> Allowed { get; set; } = new List<string>();
        public List<string> Denied { get; set; } = new List<string>();
    }

    public static class PermissionsOperations
    {
        public static string[] GetPermissionNames()
        {
            return StandInServer.Security.PERMISSIONS.ToArray();
        }

        public static string GetObjectSpec(RepObjectInfo repObject)
        {
            return StandInServer.Security.GetObjectSpec(repObject);
        }

        public static string GetPathSpec(string path)
        {
            return "path:" + path;
        }

        public static List<PermissionEntry> GetPermissions(RepositorySpec repSpec, string objectSpec)
        {
            return StandInServer.Security.GetPermissions(repSpec, objectSpec)
                .Select(p => new PermissionEntry
                {
                    Member = new SecurityMember(p.User, p.IsGroup),
                    Allowed = p.Allowed.ToList(),
                    Denied = p.Denied.ToList()
                })
                .ToList();
        }

        public static void SetPermissions(RepositorySpec repSpec, string objectSpec, List<PermissionEntry> entries)
        {
            StandInServer.Security.SetPermissions(repSpec, objectSpec, entries
                .Select(e => new PermissionData
                {
                    User = e.Member.Name,
                    IsGroup = e.Member.IsGroup,
                    Allowed = e.Allowed.ToList(),
                    Denied = e.Denied.ToList()
                })
                .ToList());
        }
    }
}
