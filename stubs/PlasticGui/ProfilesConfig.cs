// Stands in for the GUI library's server profiles: saving one makes it the client's default.
using Codice.Client.Common;

namespace PlasticGui
{
    public static class ProfilesConfig
    {
        public static void SaveProfile(ServerProfile profile)
        {
            StandInServer.ClientConfiguration.Configure(
                profile.Server, StandInServer.ClientConfiguration.GetUser());
            ClientConfig.Reset();
        }
    }
}
