// Stands in for the GUI library's memory of each workspace's explorer (expanded folders,
// selection and scroll position), kept beside the GUI config file between sessions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class WorkspaceExplorerSettings
    {
        public class Data
        {
            public List<string> ExpandedPaths { get; set; } = new List<string>();
            public List<string> SelectedPaths { get; set; } = new List<string>();
            public double ScrollX { get; set; }
            public double ScrollY { get; set; }
        }

        public static List<string> GetExpandedPaths(string configFile, Guid wkId)
        {
            return Load(configFile, wkId).ExpandedPaths;
        }

        public static List<string> GetSelectedPaths(string configFile, Guid wkId)
        {
            return Load(configFile, wkId).SelectedPaths;
        }

        public static double GetScrollXPosition(string configFile, Guid wkId)
        {
            return Load(configFile, wkId).ScrollX;
        }

        public static double GetScrollYPosition(string configFile, Guid wkId)
        {
            return Load(configFile, wkId).ScrollY;
        }

        public static void SaveExpandedPaths(string configFile, Guid wkId, List<string> paths)
        {
            Save(configFile, wkId, data => data.ExpandedPaths = paths);
        }

        public static void SaveSelectedPaths(string configFile, Guid wkId, List<string> paths)
        {
            Save(configFile, wkId, data => data.SelectedPaths = paths);
        }

        public static void SaveScrollXPosition(string configFile, Guid wkId, double value)
        {
            Save(configFile, wkId, data => data.ScrollX = value);
        }

        public static void SaveScrollYPosition(string configFile, Guid wkId, double value)
        {
            Save(configFile, wkId, data => data.ScrollY = value);
        }

        static Data Load(string configFile, Guid wkId)
        {
            Data result;
            return LoadAll(configFile).TryGetValue(wkId.ToString(), out result) ? result : new Data();
        }

        static void Save(string configFile, Guid wkId, Action<Data> change)
        {
            lock (mLock)
            {
                Dictionary<string, Data> all = LoadAll(configFile);

                Data data;
                if (!all.TryGetValue(wkId.ToString(), out data))
                {
                    data = new Data();
                    all[wkId.ToString()] = data;
                }

                change(data);
                File.WriteAllText(GetFile(configFile), JsonSerializer.Serialize(all));
            }
        }

        static Dictionary<string, Data> LoadAll(string configFile)
        {
            string file = GetFile(configFile);

            if (!File.Exists(file))
                return new Dictionary<string, Data>();

            return JsonSerializer.Deserialize<Dictionary<string, Data>>(File.ReadAllText(file));
        }

        static string GetFile(string configFile)
        {
            return Path.ChangeExtension(configFile, ".explorer.json");
        }

        static readonly object mLock = new object();
    }
}
