// Stand-in for the GUI library's record of the branches lately switched to in each workspace,
// kept in a file beside the GUI settings file: one "<workspace id> <branch guid>" per line, most
// recent first.
using System;
using System.Collections.Generic;
using System.IO;

namespace PlasticGui.WorkspaceWindow.BranchesList
{
    public static class RecentBranchesSettings
    {
        public static List<Guid> GetRecentBranches(string configFile, Guid wkId)
        {
            List<Guid> result = new List<Guid>();
            string file = configFile + ".recentbranches";

            if (!File.Exists(file))
                return result;

            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split(' ');

                if (parts.Length == 2 && parts[0] == wkId.ToString() &&
                    Guid.TryParse(parts[1], out Guid branchGuid) && !result.Contains(branchGuid))
                    result.Add(branchGuid);
            }

            return result;
        }

        // The branch goes first in the workspace's list; older entries of the same branch and
        // those past the limit are dropped.
        public static void AddRecentBranch(string configFile, Guid wkId, Guid branchGuid)
        {
            string file = configFile + ".recentbranches";
            List<string> lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
            string entry = wkId + " " + branchGuid;

            lines.Remove(entry);
            lines.Insert(0, entry);

            List<string> kept = new List<string>();
            int count = 0;
            foreach (string line in lines)
            {
                if (line.StartsWith(wkId.ToString(), StringComparison.Ordinal) && ++count > MAX_RECENT_BRANCHES)
                    continue;

                kept.Add(line);
            }

            File.WriteAllLines(file, kept);
        }

        const int MAX_RECENT_BRANCHES = 5;
    }
}
