// Stand-in for the GUI library's reading of a link to a file: its repository path and the branch
// or changeset it was taken on (null when not given).
using System;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class IsFilePlasticLink
    {
        public static bool Check(Uri uri)
        {
            return PlasticLink.GetKind(uri) == PlasticLink.FILE;
        }

        public static string GetPathFromUri(Uri uri)
        {
            return PlasticLink.GetParameter(uri, "path");
        }

        public static string GetBranchFromUri(Uri uri)
        {
            return PlasticLink.GetParameter(uri, "branch");
        }

        public static string GetChangesetFromUri(Uri uri)
        {
            return PlasticLink.GetParameter(uri, "changeset");
        }
    }
}
