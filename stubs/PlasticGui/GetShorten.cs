// Stands in for the GUI library's short forms of object names.
namespace PlasticGui
{
    public static class GetShorten
    {
        /// <summary>
        /// The last level of a branch name: "task" for "/main/task".
        /// </summary>
        public static string BranchNameFromBranch(Codice.CM.Common.BranchInfo branch)
        {
            return branch == null ? null : BranchNameFromString(branch.Name);
        }

        public static string BranchNameFromString(string branchName)
        {
            if (string.IsNullOrEmpty(branchName))
                return branchName;

            int lastSlash = branchName.LastIndexOf('/');
            return lastSlash < 0 ? branchName : branchName.Substring(lastSlash + 1);
        }

        /// <summary>
        /// A workspace path as the topbar shows it: the home folder as "~", and a long path cut
        /// to its first and last two levels ("~/.../projects/wk").
        /// </summary>
        public static string WorkspacePath(string workspacePath)
        {
            string home = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            string result = workspacePath;

            if (!string.IsNullOrEmpty(home) && result.StartsWith(home, System.StringComparison.Ordinal))
                result = "~" + result.Substring(home.Length);

            if (result.Length <= MAX_PATH_LENGTH)
                return result;

            char separator = System.IO.Path.DirectorySeparatorChar;
            string[] levels = result.Split(separator);

            if (levels.Length <= 4)
                return result;

            return string.Join(separator.ToString(),
                levels[0], "...", levels[levels.Length - 2], levels[levels.Length - 1]);
        }

        /// <summary>
        /// A working object's name as the topbar shows it: a branch by its last level, any other
        /// object (changeset number, label) as it is.
        /// </summary>
        public static string ObjectName(string objectName, string objectType)
        {
            if (objectType == PlasticLocalization.GetString(PlasticLocalization.Name.LabelObjectTypeBranch))
                return BranchNameFromString(objectName);

            return objectName;
        }

        /// <summary>
        /// A server as the topbar shows it: without its port ("host" for "host:8087").
        /// </summary>
        public static string ServerName(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
                return serverName;

            int colon = serverName.LastIndexOf(':');
            return colon <= 0 ? serverName : serverName.Substring(0, colon);
        }

        const int MAX_PATH_LENGTH = 40;
    }
}
