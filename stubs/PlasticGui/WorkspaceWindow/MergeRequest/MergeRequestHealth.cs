// Stand-in for the GUI library's merge request health: whether the reviewed branch can be
// merged cleanly and is approved.
using System.Collections.Generic;

using Codice.CM.Common;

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
            if (reviewStatus == Codice.CM.Common.CodeReviewStatus.Approved)
                return true;

            return !isReviewRequired && reviewersCount == 0;
        }

        // A branch's merge request is healthy once approved, unhealthy while changes are asked
        // for or left unresolved; with no merge request, or one still under way, there is no
        // health to tell.
        public static Status Calculate(List<MergeRequestData> mergeRequests)
        {
            if (mergeRequests == null || mergeRequests.Count == 0)
                return Status.None;

            return Calculate(mergeRequests[0].Info);
        }

        public static Status Calculate(ReviewInfo info)
        {
            if (info == null || !info.IsMergeRequest)
                return Status.None;

            if (info.MergeRequestStatus == MergeRequestStatus.ChangesRequested ||
                info.UnresolvedChangesCount > 0)
                return Status.Unhealthy;

            if (info.MergeRequestStatus == MergeRequestStatus.Approved)
                return Status.Healthy;

            return Status.None;
        }
    }
}
