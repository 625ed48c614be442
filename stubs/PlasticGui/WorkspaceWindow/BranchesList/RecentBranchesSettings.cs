// Stand-in for the GUI library's record of the branches lately switched to in each workspace,
// kept in a file beside the GUI settings file: one "<workspace id> <branch guid>" per line.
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
    }
}
