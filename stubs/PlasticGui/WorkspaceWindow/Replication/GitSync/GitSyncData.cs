// Stand-in for the GUI library's Git sync request: the repository, the Git URL and the
// credentials the user entered, with their validation.
using Codice.CM.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Replication.GitSync
{
    public class GitSyncData
    {
        public bool Result { get; set; }
        public RepositoryInfo RepositoryInfo { get; private set; }
        public HashAlgorithmType HashAlgorithmType { get; private set; }
        public string GitUrl { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public GitSyncData(
            RepositoryInfo repositoryInfo,
            HashAlgorithmType hashAlgorithmType,
            string gitUrl,
            string userName,
            string password)
        {
            RepositoryInfo = repositoryInfo;
            HashAlgorithmType = hashAlgorithmType;
            GitUrl = gitUrl == null ? null : gitUrl.Trim();
            UserName = userName;
            Password = password;
        }
    }

    public static class GitSyncDataValidation
    {
        public static bool Validate(GitSyncData data, IProgressControls progressControls)
        {
            if (data.RepositoryInfo == null)
            {
                progressControls.ShowError("The repository could not be read.");
                return false;
            }

            if (string.IsNullOrEmpty(data.GitUrl))
            {
                progressControls.ShowError("Enter the URL of the Git repository.");
                return false;
            }

            return true;
        }
    }
}
