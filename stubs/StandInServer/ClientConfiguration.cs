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

        // Any other setting of client.conf, by its element name (null when not set).
        public static string ReadSetting(string name)
        {
            return Read(name);
        }

        public static void WriteSetting(string name, string value)
        {
            string file = GetFile();
            XDocument doc = File.Exists(file)
                ? XDocument.Load(file) : new XDocument(new XElement("ClientConfigData"));
            doc.Root.SetElementValue(name, value);
            doc.Save(file);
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
