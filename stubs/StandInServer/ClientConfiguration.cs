// Stand-in server: the client's own settings, client.conf in the user config folder (server, user).
using System;
using System.IO;
using System.Xml.Linq;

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
            return Read("WorkspaceServer");
        }

        public static string GetUser()
        {
            string user = Read("User");
            return string.IsNullOrEmpty(user) ? Environment.UserName : user;
        }

        // Configuring the client: writes client.conf and creates the server's folder.
        public static void Configure(string server, string user)
        {
            XElement root = new XElement("ClientConfigData",
                new XElement("WorkspaceServer", server),
                new XElement("User", user ?? string.Empty));
            root.Save(GetFile());

            Store.CreateServer(server);
        }

        static string Read(string name)
        {
            string file = GetFile();

            if (!File.Exists(file))
                return null;

            XElement element = XDocument.Load(file).Root.Element(name);
            return element == null ? null : element.Value;
        }

        static string GetFile()
        {
            return UserConfigFolder.GetConfigFile("client.conf");
        }
    }
}
