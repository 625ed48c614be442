// Stand-in server: the client's own settings, client.conf in the user config folder (server,
// user and the client's options).
using System;
using System.IO;
using System.Xml.Serialization;

using Codice.Client.Common;
using Codice.Utils;

namespace StandInServer
{
    public static class ClientConfiguration
    {
        public static bool IsConfigured()
        {
            return File.Exists(GetFile());
        }

        public static string GetServer()
        {
            return Load().WorkspaceServer;
        }

        public static string GetUser()
        {
            string user = Load().User;
            return string.IsNullOrEmpty(user) ? Environment.UserName : user;
        }

        // Configuring the client: writes client.conf and creates the server's folder.
        public static void Configure(string server, string user)
        {
            ClientConfigData data = Load();
            data.WorkspaceServer = server;
            data.User = user;
            Save(data);

            Store.CreateServer(server);
        }

        public static ClientConfigData Load()
        {
            string file = GetFile();

            if (!File.Exists(file))
                return new ClientConfigData();

            using (FileStream stream = File.OpenRead(file))
                return (ClientConfigData)mSerializer.Deserialize(stream);
        }

        public static void Save(ClientConfigData data)
        {
            using (FileStream stream = File.Create(GetFile()))
                mSerializer.Serialize(stream, data);
        }

        public static string GetFile()
        {
            return UserConfigFolder.GetConfigFile("client.conf");
        }

        static readonly XmlSerializer mSerializer = new XmlSerializer(typeof(ClientConfigData));
    }
}
