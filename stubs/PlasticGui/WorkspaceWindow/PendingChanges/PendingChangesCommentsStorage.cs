// Stands in for the GUI library's draft checkin comment of each workspace, kept in the user
// config folder from one session to the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class PendingChangesCommentsStorage
    {
        public static void SaveComment(Guid wkId, string comment)
        {
            lock (mLock)
            {
                Dictionary<string, string> comments = Load();

                if (string.IsNullOrEmpty(comment))
                    comments.Remove(wkId.ToString());
                else
                    comments[wkId.ToString()] = comment;

                File.WriteAllText(GetFile(), JsonSerializer.Serialize(comments));
            }
        }

        public static string GetComment(Guid wkId)
        {
            lock (mLock)
            {
                string result;
                return Load().TryGetValue(wkId.ToString(), out result) ? result : null;
            }
        }

        static Dictionary<string, string> Load()
        {
            string file = GetFile();

            if (!File.Exists(file))
                return new Dictionary<string, string>();

            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
        }

        static string GetFile()
        {
            return UserConfigFolder.GetConfigFile("pendingchanges-comments.json");
        }

        static readonly object mLock = new object();
    }
}
