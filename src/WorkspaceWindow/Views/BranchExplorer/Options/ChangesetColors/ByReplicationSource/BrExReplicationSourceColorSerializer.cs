/*
 * Persists replication source colors as a plain text file in the user config folder, one entry per
 * line, with fields joined by SEPARATOR. Load reads every line and keeps the ones Parse accepts.
 * SaveConfig rewrites the whole file from a list. UpdateReplicationSourceInConfig replaces the
 * matching entry in the caller's list and then saves that list. The path is resolved on every call
 * through GetConfigFile, so a path set with SetConfigFileForTesting applies to all later reads and
 * writes.
 */
using System.Collections.Generic;
using System.IO;

using Avalonia.Media;

using Codice.Client.Common.Specs.Generators;
using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource
{
    internal static class BrExReplicationSourceColorSerializer
    {
        /// <summary>
        /// The path is static state shared by all callers; passing null or an empty string restores
        /// the user config file.
        /// </summary>
        internal static void SetConfigFileForTesting(string configFile)
        {
            mConfigFileForTesting = configFile;
        }

        internal static List<BrExReplicationSourceColor> Load()
        {
            List<BrExReplicationSourceColor> result =
                new List<BrExReplicationSourceColor>();

            string configFile = GetConfigFile();

            // A missing file is not an error: callers get an empty list, as on first use.
            if (!File.Exists(configFile))
                return result;

            using (System.IO.StreamReader reader = new StreamReader(configFile))
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    // Lines that fail to parse come back as null and are skipped, so one bad line
                    // does not drop the rest of the file.
                    BrExReplicationSourceColor replicationSource = Parse(line);

                    if (replicationSource != null)
                        result.Add(replicationSource);

                    line = reader.ReadLine();
                }
            }

            return result;
        }

        internal static void UpdateReplicationSourceInConfig(
            BrExReplicationSourceColor replicationSource,
            List<BrExReplicationSourceColor> replicationSources)
        {
            int index = FindIndexBySpec(
                replicationSource,
                replicationSources);

            // When no entry matches the spec, neither the list nor the file is changed.
            if (index == -1)
                return;

            // The caller's list is modified in place before being written, so it stays in step
            // with the file.
            replicationSources[index] = replicationSource;

            SaveConfig(replicationSources);
        }

        internal static void SaveConfig(List<BrExReplicationSourceColor> replicationSources)
        {
            // append is false, so the file is truncated and afterwards holds exactly the given
            // list; an empty list leaves an empty file.
            using (System.IO.StreamWriter writer = new StreamWriter(
                       GetConfigFile(), false))
            {
                foreach (BrExReplicationSourceColor replicationSource in replicationSources)
                {
                    writer.WriteLine(
                        GetLine(
                            replicationSource.RepSpec.ToString(),
                            replicationSource.Alias,
                            replicationSource.Color,
                            replicationSource.IsVisible));
                }
            }
        }

        static int FindIndexBySpec(
            BrExReplicationSourceColor replicationSource,
            List<BrExReplicationSourceColor> replicationSources)
        {
            int index = -1;
            for (int i = 0; i < replicationSources.Count; i++)
            {
                if (replicationSources[i].RepSpec != replicationSource.RepSpec)
                    continue;

                index = i;
                break;
            }

            return index;
        }

        static string GetLine(
            string repSpec,
            string alias,
            Color color,
            bool isVisible)
        {
            // Field order is spec, alias, ARGB color as an integer, then visibility as True or
            // False; Parse reads them back from the same positions.
            return string.Format(
                "{1}{0}{2}{0}{3}{0}{4}",
                SEPARATOR,
                repSpec,
                alias,
                color.ToArgb(),
                isVisible);
        }

        static BrExReplicationSourceColor Parse(string line)
        {
            try
            {
                string[] values = line.Split(
                    new[] { SEPARATOR },
                    System.StringSplitOptions.None);

                // Fewer than four fields means the line is rejected; extra fields are ignored.
                if (values.Length < 4)
                    return null;

                string repSpec = values[0];
                string alias = values[1];
                Color color = Avalonia.Media.ColorExtensions.FromArgb(int.Parse(values[2]));
                bool isVisible = bool.Parse(values[3]);

                return new BrExReplicationSourceColor(
                    RepositorySpecGenerator.Parse(false, repSpec),
                    alias,
                    isVisible,
                    color);
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("Error parsing a BrExReplicationSourceColor: {0}", ex.Message);
            }

            return null;
        }

        static string GetConfigFile()
        {
            if (!string.IsNullOrEmpty(mConfigFileForTesting))
                return mConfigFileForTesting;

            return UserConfigFolder.GetConfigFile(CONFIGFILE);
        }

        static string SEPARATOR = "_@#@_";
        static string CONFIGFILE = "replicationsourcesinfo.conf";

        static string mConfigFileForTesting;

        static readonly ILog mLog = LogManager.GetLogger("BrExReplicationSourceColorSerializer");
    }
}
