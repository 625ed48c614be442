// Stand-in for the GUI library's user and group lookup behind the member pickers, answered by the
// stand-in server.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Security
{
    // Where the members come from: the server's user directory.
    public enum EnumSecurityMembers
    {
        Users
    }

    public static class SelectUserGroupDialogOperations
    {
        public static SecurityMember[] GetSecurityMembers(
            string server, EnumSecurityMembers members, string filter, bool bExcludeGroups)
        {
            return StandInServer.Security.GetMembers(server, filter, bExcludeGroups).ToArray();
        }
    }
}
