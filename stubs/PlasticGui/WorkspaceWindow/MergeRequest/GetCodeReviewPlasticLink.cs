// Stand-in for the GUI library's plastic link of a code review or merge request:
// plastic://<server>/<repository>/<codereview|mergerequest>/<id>, with "?tab=changes" to open
// the changes tab.
using System;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public static class GetCodeReviewPlasticLink
    {
        public static string From(
            RepositorySpec repSpec, long reviewId, bool bShowReviewChangesTab, bool isMergeRequest)
        {
            return string.Format("plastic://{0}/{1}/{2}/{3}{4}",
                Uri.EscapeDataString(repSpec.Server),
                Uri.EscapeDataString(repSpec.Name),
                isMergeRequest ? MERGE_REQUEST : CODE_REVIEW,
                reviewId,
                bShowReviewChangesTab ? CHANGES_TAB : string.Empty);
        }

        public static bool TryParse(
            string link, out RepositorySpec repSpec, out long reviewId, out bool bShowReviewChangesTab)
        {
            repSpec = null;
            reviewId = 0;
            bShowReviewChangesTab = false;

            Uri uri;
            if (!Uri.TryCreate(link, UriKind.Absolute, out uri) || uri.Scheme != "plastic")
                return false;

            string[] path = uri.AbsolutePath.Trim('/').Split('/');

            if (path.Length != 3 || (path[1] != CODE_REVIEW && path[1] != MERGE_REQUEST) ||
                !long.TryParse(path[2], out reviewId))
                return false;

            repSpec = RepositorySpec.BuildFromNameAndResolvedServer(
                Uri.UnescapeDataString(path[0]),
                Uri.UnescapeDataString(uri.GetComponents(UriComponents.HostAndPort, UriFormat.Unescaped)));
            bShowReviewChangesTab = uri.Query == CHANGES_TAB;
            return true;
        }

        const string CODE_REVIEW = "codereview";
        const string MERGE_REQUEST = "mergerequest";
        const string CHANGES_TAB = "?tab=changes";
    }
}
