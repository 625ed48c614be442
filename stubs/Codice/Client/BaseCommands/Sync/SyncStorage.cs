// Stand-in for the client library's sync storage: per repository and sync type (git), the remote
// URL and which changeset matches which remote commit, in a JSON file under the user config
// folder, beside the local mirror of the remote.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

using Codice.Utils;

namespace Codice.Client.BaseCommands.Sync
{
    public class SyncRepositorySettings
    {
        public string Url { get; set; }
    }

    public class SyncSettings
    {
        public SyncRepositorySettings Repository { get; set; } = new SyncRepositorySettings();
        // Changeset GUID to remote commit.
        public Dictionary<Guid, string> Changesets { get; set; } = new Dictionary<Guid, string>();
    }
}

namespace Codice.Client.BaseCommands.Sync.Storage
{
    public static class SyncStorage
    {
        public static SyncSettings LoadRepositorySettings(string syncType, string server, Guid repGuid)
        {
            string file = GetSettingsFile(syncType, repGuid);

            if (!File.Exists(file))
                return null;

            return JsonSerializer.Deserialize<SyncSettings>(File.ReadAllText(file));
        }

        public static void SaveRepositorySettings(string syncType, Guid repGuid, SyncSettings settings)
        {
            string file = GetSettingsFile(syncType, repGuid);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(settings));
        }

        public static string GetRepositoryDirectory(string syncType, Guid repGuid)
        {
            return Path.Combine(UserConfigFolder.GetConfigDirectory(), "sync", syncType, repGuid.ToString());
        }

        static string GetSettingsFile(string syncType, Guid repGuid)
        {
            return Path.Combine(GetRepositoryDirectory(syncType, repGuid), "settings.json");
        }
    }
}
