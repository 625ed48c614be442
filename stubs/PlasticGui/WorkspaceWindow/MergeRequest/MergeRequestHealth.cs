// Stand-in for the GUI library's merge request health: whether the reviewed branch can be
// merged cleanly and is approved.
namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public static class MergeRequestHealth
    {
        public enum Status
        {
            None,
            Healthy,
            Unhealthy,
            Outdated,
            HasConflicts
        }

        // A review that needs reviewers is approved once they have all approved it; one that
        // doesn't, when nobody asked for changes.
        public static bool IsApproved(
            Codice.CM.Common.CodeReviewStatus reviewStatus, int reviewersCount, bool isReviewRequired)
        {
            if (reviewStatus == Codice.CM.Common.CodeReviewStatus.Reviewed)
                return true;

            return !isReviewRequired && reviewersCount == 0;
        }
    }
}
