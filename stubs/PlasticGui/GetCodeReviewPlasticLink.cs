// Stand-in for the GUI library's link to a code review or merge request; forGluon asks for the
// companion app to open it.
using Codice.CM.Common;

namespace PlasticGui
{
    public static class GetCodeReviewPlasticLink
    {
        public static string From(RepositorySpec repSpec, long reviewId, bool forGluon, bool isMergeRequest)
        {
            return PlasticLink.Build(PlasticLink.REVIEW, repSpec,
                "id", reviewId.ToString(),
                "type", isMergeRequest ? "mergerequest" : "codereview",
                "app", forGluon ? "gluon" : null);
        }
    }
}
