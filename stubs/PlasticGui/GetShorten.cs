// Stands in for the GUI library's short forms of object names.
namespace PlasticGui
{
    public static class GetShorten
    {
        /// <summary>
        /// The last level of a branch name: "task" for "/main/task".
        /// </summary>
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

        const int MAX_PATH_LENGTH = 40;
    }
}
