// Stand-in for the GUI library's server administrator checks, answered by the stand-in server.
using StandInServer;

namespace PlasticGui.Configuration
{
    public static class AdministratorActions
    {
        public static bool IsCurrentUserAdmin(string server)
        {
            return License.IsAdmin(server, ClientConfiguration.GetUser());
        }

        // A user can't grant itself rights it doesn't have, so this succeeds only for an admin.
        public static bool TryToMakeUserAdmin(string server)
        {
            return IsCurrentUserAdmin(server);
        }
    }
}
