// Stands in for the GUI library's usage-event organization: the cloud organization of the default server, empty for others.
using StandInServer;

namespace PlasticGui.EventTracking
{
    public static class GetEventCloudOrganization
    {
        // Every workspace of the stand-in works against the default server.
        public static string FromCurrentWorkspace()
        {
            return Default();
        }

        public static string Default()
        {
            string server = ClientConfiguration.GetServer() ?? string.Empty;
            int cloudSuffix = server.IndexOf("@cloud", System.StringComparison.OrdinalIgnoreCase);
            return cloudSuffix > 0 ? server.Substring(0, cloudSuffix) : string.Empty;
        }
    }
}
