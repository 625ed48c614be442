// Stands in for the GUI library's links to a workspace item, as the program opens them again:
// plastic://<server>/<repository>/<path>, with ?branch= or ?changeset= to pin the revision.
using System;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    // the menu names each mode by what it links to, the operation by the revision it pins
    public enum CopyLinkMode
    {
        OnRepository,
        OnCurrentBranch,
        OnCurrentChangeset,
        FromSelectedView = OnRepository,
        AtWorkingBranch = OnCurrentBranch,
        AtWorkingChangeset = OnCurrentChangeset
    }

    public static class GetFilePlasticLink
    {
        public static string FromPath(string wkPath, RepositorySpec repSpec, string path)
        {
            return string.Format("{0}/{1}", GetDiffPlasticLink.ForRepository(repSpec),
                Uri.EscapeDataString(WorkspacePath.GetWorkspaceRelativePath(wkPath, path))
                    .Replace("%2F", "/").Replace("%5C", "/"));
        }

        public static string FromPathOnBranch(
            string wkPath, RepositorySpec repSpec, string branchName, string path)
        {
            return string.Format("{0}?branch={1}",
                FromPath(wkPath, repSpec, path), Uri.EscapeDataString(branchName));
        }

        public static string FromPathOnChangeset(
            string wkPath, RepositorySpec repSpec, string changesetId, string path)
        {
            return string.Format("{0}?changeset={1}",
                FromPath(wkPath, repSpec, path), Uri.EscapeDataString(changesetId));
        }
    }
}
