// Stands in for the GUI library's memory of the notices the user dismissed, kept beside the GUI
// config file so they don't come back in later sessions.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PlasticGui.WorkspaceWindow
{
    /// <summary>
    /// Each notice's flag sits under its name in a JSON map; a missing file or name reads false,
    /// and saving rewrites the map.
    /// </summary>
    public class NotificationSettings
    {
        public static readonly NotificationSettings SmartLocks = new NotificationSettings("SmartLocks");

        public bool IsNotificationDismissed(string configFile)
        {
            bool result;
            return Load(configFile).TryGetValue(mName, out result) && result;
        }

        public void SaveIsNotificationDismissed(string configFile, bool bDismissed)
        {
            Dictionary<string, bool> settings = Load(configFile);
            settings[mName] = bDismissed;
            File.WriteAllText(GetFile(configFile), JsonSerializer.Serialize(settings));
        }

        NotificationSettings(string name)
        {
            mName = name;
        }

        static Dictionary<string, bool> Load(string configFile)
        {
            string file = GetFile(configFile);

            if (!File.Exists(file))
                return new Dictionary<string, bool>();

            return JsonSerializer.Deserialize<Dictionary<string, bool>>(File.ReadAllText(file));
        }

        static string GetFile(string configFile)
        {
            return Path.ChangeExtension(configFile, ".notifications.json");
        }

        readonly string mName;
    }
}
