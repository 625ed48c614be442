/*
 * Stores per-user changeset colors in a text file in the user config folder, one line per user
 * with SEID data, nickname, ARGB color and Id joined by SEPARATOR. LoadConfig builds the list from
 * the file. AddUsersToConfig, UpdateUserInConfig and DeleteUserFromConfig each change the caller's
 * list in place and then rewrite the whole file from it. New users are matched by SeidData, while
 * updates and deletions are matched by Id.
 */
using System.Collections.Generic;
using System.IO;

using Codice.LogWrapper;
using Codice.Utils;

using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser
{
    internal static class BrExUserColorSerializer
    {
        /// <summary>
        /// Static state shared by every caller; a null or empty path makes GetConfigFile fall back
        /// to the user config folder.
        /// </summary>
        internal static void SetConfigFileForTesting(string configFile)
        {
            mConfigFileForTesting = configFile;
        }

        internal static List<BrExUserColor> LoadConfig()
        {
            List<BrExUserColor> result = new List<BrExUserColor>();

            string configFile = GetConfigFile();

            // No file yet means no colors are configured, so an empty list is returned.
            if (!File.Exists(configFile))
                return result;

            using (StreamReader reader = new StreamReader(configFile))
            {
                string line = reader.ReadLine();

                while (line != null)
                {
                    BrExUserColor user = Parse(line);

                    // Unparsable lines are dropped here; Parse has already logged the ones that
                    // threw.
                    if (user != null)
                        result.Add(user);

                    line = reader.ReadLine();
                }
            }

            return result;
        }

        internal static void AddUsersToConfig(
            List<BrExUserColor> users,
            List<BrExUserColor> config)
        {
            // A user whose SeidData already appears in config is skipped, so adding the same user
            // twice keeps one entry with its existing color and Id.
            foreach (BrExUserColor user in users)
            {
                int existingUserIndex = FindIndexByData(user, config);

                if (existingUserIndex >= 0)
                    continue;

                config.Add(user);
            }

            // The file is rewritten even when every user was already present.
            SaveConfig(config);
        }

        internal static void UpdateUserInConfig(
            BrExUserColor user,
            List<BrExUserColor> users)
        {
            int index = FindIndexById(user, users);

            // An Id not in the list leaves both the list and the file untouched.
            if (index == -1)
                return;

            users[index] = user;

            SaveConfig(users);
        }

        internal static void DeleteUserFromConfig(
            BrExUserColor user,
            List<BrExUserColor> users)
        {
            int index = FindIndexById(user, users);

            if (index == -1)
                return;

            users.RemoveAt(index);

            SaveConfig(users);
        }

        static void SaveConfig(List<BrExUserColor> users)
        {
            // append is false: the file is overwritten with exactly the current list, so entries
            // removed from the list also disappear from disk.
            using (StreamWriter writer = new StreamWriter(
                       GetConfigFile(), false))
            {
                foreach (BrExUserColor userColor in users)
                    writer.WriteLine(GetLine(userColor));
            }
        }

        static int FindIndexById(
            BrExUserColor user,
            List<BrExUserColor> users)
        {
            int index = -1;
            for (int i = 0; i < users.Count; i++)
            {
                if (users[i].Id != user.Id)
                    continue;

                index = i;
                break;
            }

            return index;
        }

        static int FindIndexByData(
            BrExUserColor user,
            List<BrExUserColor> users)
        {
            int index = -1;
            for (int i = 0; i < users.Count; i++)
            {
                if (users[i].SeidData != user.SeidData)
                    continue;

                index = i;
                break;
            }

            return index;
        }

        static string GetLine(BrExUserColor user)
        {
            // Writes fields in the order Parse reads them: SeidData, OtherNickName, color as a
            // signed ARGB integer, then the Guid Id.
            return string.Format("{0}{1}{2}{3}{4}{5}{6}",
                user.SeidData,
                SEPARATOR,
                user.OtherNickName,
                SEPARATOR,
                user.Color.ToArgb(),
                SEPARATOR,
                user.Id.ToString());
        }

        static BrExUserColor Parse(string line)
        {
            try
            {
                string[] values = line.Split(
                    new[] { SEPARATOR },
                    System.StringSplitOptions.None);

                // Lines with fewer than four fields are rejected without logging.
                if (values.Length < 4)
                    return null;

                // int.Parse and the Guid constructor throw on malformed text; the catch below logs
                // the error and the line is skipped.
                return new BrExUserColor
                {
                    SeidData = values[0],
                    OtherNickName = values[1],
                    Color = Avalonia.Media.ColorExtensions.FromArgb(int.Parse(values[2])),
                    Id = new System.Guid(values[3])
                };
            }
            catch (System.Exception e)
            {
                mLog.ErrorFormat(
                    "Error parsing a BrExUserColor user: {0}",
                    e.Message);
            }

            return null;
        }

        static string GetConfigFile()
        {
            if (!string.IsNullOrEmpty(mConfigFileForTesting))
                return mConfigFileForTesting;

            return UserConfigFolder.GetConfigFile(CONFIG_FILE);
        }

        static string mConfigFileForTesting;

        const string SEPARATOR = "_@#@_";
        const string CONFIG_FILE = "branchexplorerusercolors.conf";

        static readonly ILog mLog = LogManager.GetLogger("BrExUserColorSerializer");
    }
}
