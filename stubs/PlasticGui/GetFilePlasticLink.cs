// Stand-in for the GUI library's link to a workspace file, as it is now or on a branch or changeset.
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui
{
    public static class GetFilePlasticLink
    {
        public static string FromPath(string wkPath, RepositorySpec repSpec, string path)
        {
            return Build(wkPath, repSpec, path, null, null);
        }

        public static string FromPathOnBranch(string wkPath, RepositorySpec repSpec, string branch, string path)
        {
            return Build(wkPath, repSpec, path, branch, null);
        }

        public static string FromPathOnChangeset(string wkPath, RepositorySpec repSpec, string changeset, string path)
        {
            return Build(wkPath, repSpec, path, null, changeset);
        }

        static string Build(string wkPath, RepositorySpec repSpec, string path, string branch, string changeset)
        {
            return PlasticLink.Build(PlasticLink.FILE, repSpec,
                "path", WorkspacePath.ClientToCM(path, wkPath),
                "branch", branch,
                "changeset", changeset);
        }
    }
}
