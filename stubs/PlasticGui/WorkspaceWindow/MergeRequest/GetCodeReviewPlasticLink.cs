// Stand-in for the GUI library's plastic link of a code review or merge request: a review link
// with its id, and "tab=changes" to open the changes tab.
using System;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public static class GetCodeReviewPlasticLink
    {
        public static string From(
            RepositorySpec repSpec, long reviewId, bool bShowReviewChangesTab, bool isMergeRequest)
        {
            return PlasticLink.Build(PlasticLink.REVIEW, repSpec,
                "id", reviewId.ToString(),
                "type", isMergeRequest ? "mergerequest" : "codereview",
                "tab", bShowReviewChangesTab ? CHANGES_TAB : null);
        }

        public static bool TryParse(
            string link, out RepositorySpec repSpec, out long reviewId, out bool bShowReviewChangesTab)
        {
            repSpec = null;
            reviewId = 0;
            bShowReviewChangesTab = false;

            Uri uri = PlasticLink.Parse(link);

            if (uri == null || PlasticLink.GetKind(uri) != PlasticLink.REVIEW ||
                !long.TryParse(PlasticLink.GetParameter(uri, "id"), out reviewId))
                return false;

            repSpec = CreateRepSpecFromUri.GetRepSpecFromUri(uri);
            bShowReviewChangesTab = PlasticLink.GetParameter(uri, "tab") == CHANGES_TAB;
            return repSpec != null;
        }

        const string CHANGES_TAB = "changes";
    }
}
