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
    }
}
