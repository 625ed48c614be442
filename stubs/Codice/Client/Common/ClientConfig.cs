// Stand-in for the client library's configuration: client.conf in the user config folder,
// kept by the stand-in server's ClientConfiguration.
namespace Codice.Client.Common
{
    public class ClientConfig
    {
        public static ClientConfig Get()
        {
            return new ClientConfig();
        }

        public static bool IsConfigured()
        {
            return StandInServer.ClientConfiguration.IsConfigured();
        }

        public ClientConfigData GetClientConfigData()
        {
            return ClientConfigData.Read();
        }

        public void Save(ClientConfigData data)
        {
            data.Write();
        }

        public string GetDefaultServer()
        {
            return StandInServer.ClientConfiguration.GetServer();
        }
    }
}
