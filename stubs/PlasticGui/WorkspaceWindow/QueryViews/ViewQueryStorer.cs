// Stand-in for the GUI library's store of the query views' queries: the default query each view
// starts with and the history of queries run, per workspace (in the user config folder without one).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

using Codice.CM.Common;
using Codice.Utils;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public class ViewQueryStorer
    {
        public Dictionary<string, string> DefaultQueries { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, List<string>> History { get; set; } = new Dictionary<string, List<string>>();

        public static ViewQueryStorer Get(WorkspaceInfo wkInfo)
        {
            string file = GetFile(wkInfo);

            ViewQueryStorer result = File.Exists(file) ?
                JsonSerializer.Deserialize<ViewQueryStorer>(File.ReadAllText(file)) :
                new ViewQueryStorer();

            result.mFile = file;
            return result;
        }

        public string GetDefaultQuery(ViewType viewType)
        {
            string result;
            return DefaultQueries.TryGetValue(viewType.ToString(), out result) ? result : null;
        }

        public void SetDefaultQuery(ViewType viewType, string query)
        {
            DefaultQueries[viewType.ToString()] = query;
            Save();
        }

        public void Reset(ViewType viewType)
        {
            DefaultQueries.Remove(viewType.ToString());
            Save();
        }

        public List<string> GetHistory(string key)
        {
            List<string> result;
            return History.TryGetValue(key, out result) ? result : new List<string>();
        }

        /// <summary>
        /// The last query run goes first; a repeated one moves up instead of being added again.
        /// </summary>
        public void AddToHistory(string key, string query)
        {
            List<string> history = GetHistory(key);
            history.Remove(query);
            history.Insert(0, query);

            if (history.Count > MAX_HISTORY)
                history.RemoveRange(MAX_HISTORY, history.Count - MAX_HISTORY);

            History[key] = history;
            Save();
        }

        void Save()
        {
            File.WriteAllText(mFile, JsonSerializer.Serialize(this));
        }

        static string GetFile(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return UserConfigFolder.GetConfigFile(FILE_NAME);

            return Path.Combine(wkInfo.ClientPath, WorkspaceMetadata.DIRECTORY, FILE_NAME);
        }

        string mFile;

        const string FILE_NAME = "queries.conf";
        const int MAX_HISTORY = 20;
    }
}
