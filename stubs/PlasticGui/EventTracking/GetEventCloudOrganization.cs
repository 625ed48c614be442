// Stands in for the GUI library's usage-event organization: the cloud organization of the default server, empty for others.
using StandInServer;

namespace PlasticGui.EventTracking
{
    public static class GetEventCloudOrganization
    {
        public static string Default()
        {
            string server = ClientConfiguration.GetServer() ?? string.Empty;
            int cloudSuffix = server.IndexOf("@cloud", System.StringComparison.OrdinalIgnoreCase);
            return cloudSuffix > 0 ? server.Substring(0, cloudSuffix) : string.Empty;
        }
    }
}
