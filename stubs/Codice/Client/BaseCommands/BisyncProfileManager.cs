// Stand-in for the client library's store of credentials per remote URL for the sync with other
// version-control systems: a JSON file in the user config folder, readable by its owner only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class BisyncCredentials
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }

    public class BisyncProfileManager
    {
        public void Add(string url, string userName, string password)
        {
            Dictionary<string, BisyncCredentials> profiles = Load();
            profiles[url] = new BisyncCredentials { Username = userName ?? string.Empty, Password = password ?? string.Empty };

            string file = UserConfigFolder.GetConfigFile(FILE_NAME);
            File.WriteAllText(file, JsonSerializer.Serialize(profiles));

            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }

        public BisyncCredentials GetFromURL(string url)
        {
            BisyncCredentials result;

            if (url != null && Load().TryGetValue(url, out result))
                return result;

            return new BisyncCredentials();
        }

        static Dictionary<string, BisyncCredentials> Load()
        {
            string file = UserConfigFolder.GetConfigFile(FILE_NAME);

            if (!File.Exists(file))
                return new Dictionary<string, BisyncCredentials>();

            return JsonSerializer.Deserialize<Dictionary<string, BisyncCredentials>>(File.ReadAllText(file));
        }

        const string FILE_NAME = "bisyncprofiles.json";
    }
}
