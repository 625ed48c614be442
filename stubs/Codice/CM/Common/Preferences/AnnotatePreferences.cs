// Stands in for the client library's stored preferences of the annotate view: what it shows
// beside each line, kept in a JSON file of the user config folder.
using System.IO;
using System.Text.Json;

using Codice.Utils;
using PlasticGui.WorkspaceWindow.Annotate;

namespace Codice.CM.Common.Preferences
{
    public static class AnnotatePreferences
    {
        public static AnnotateMetadataOptions LoadMetadataOptions()
        {
            string file = GetFile();

            if (!File.Exists(file))
                return new AnnotateMetadataOptions();

            return JsonSerializer.Deserialize<AnnotateMetadataOptions>(File.ReadAllText(file));
        }

        public static void SaveMetadataOptions(AnnotateMetadataOptions options)
        {
            File.WriteAllText(GetFile(), JsonSerializer.Serialize(options));
        }

        static string GetFile()
        {
            return Path.Combine(UserConfigFolder.GetConfigDirectory(), "annotate.conf");
        }
    }
}
