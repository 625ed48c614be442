// Stand-in for the GUI library's merge request presets of the sidebar (needs my review, opened by
// me) and the count of the reviews each one shows.
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.MergeRequests
{
    // The plain merge requests entry of the sidebar is no preset at all.
    public enum MergeRequestsSidebarPreset
    {
        None,
        MergeRequests = None,
        NeedsMyReview,
        OpenedByMe
    }

    public static class MergeRequestsSidebarPresetOperations
    {
        public interface IUpdatePresetCounts
        {
            void UpdateNeedsMyReviewCount(int count);
            void UpdateOpenedByMeCount(int count);
        }

        public static void RefreshCounts(WorkspaceInfo wkInfo, IUpdatePresetCounts updatePresetCounts)
        {
            if (wkInfo == null || updatePresetCounts == null)
                return;

            int needsMyReview = 0;
            int openedByMe = 0;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    QueryResult result = Plastic.API.FindQuery(wkInfo, "find reviews");

                    for (int i = 0; i < result.Result.Length; i++)
                    {
                        SEID currentUser = Plastic.API.GetCurrentUser(result.RepInfos[i].Server).User;

                        foreach (ReviewInfo review in result.Result[i])
                        {
                            if (IsMatch(review, currentUser, MergeRequestsSidebarPreset.NeedsMyReview))
                                needsMyReview++;

                            if (IsMatch(review, currentUser, MergeRequestsSidebarPreset.OpenedByMe))
                                openedByMe++;
                        }
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                        return;

                    updatePresetCounts.UpdateNeedsMyReviewCount(needsMyReview);
                    updatePresetCounts.UpdateOpenedByMeCount(openedByMe);
                });
        }

        // Needs my review: a live review of someone else where my vote is still to come.
        // Opened by me: a live review I own.
        public static bool IsMatch(ReviewInfo review, SEID currentUser, MergeRequestsSidebarPreset preset)
        {
            switch (preset)
            {
                case MergeRequestsSidebarPreset.NeedsMyReview:
                    return IsLive(review) && !currentUser.Equals(review.Owner) &&
                        review.Reviewers != null && review.Reviewers.Exists(r =>
                            currentUser.Equals(r.Reviewer) && IsVoteToCome(r.Status));
                case MergeRequestsSidebarPreset.OpenedByMe:
                    return IsLive(review) && currentUser.Equals(review.Owner);
                default:
                    return true;
            }
        }

        static bool IsLive(ReviewInfo review)
        {
            if (!review.IsMergeRequest)
                return review.StatusId != (int)CodeReviewStatus.Approved;

            return review.MergeRequestStatus != MergeRequestStatus.Closed &&
                review.MergeRequestStatus != MergeRequestStatus.Merged &&
                review.MergeRequestStatus != MergeRequestStatus.Abandoned;
        }

        static bool IsVoteToCome(CodeReviewStatus status)
        {
            return status == CodeReviewStatus.Pending ||
                status == CodeReviewStatus.VoteRequired ||
                status == CodeReviewStatus.UnderReview;
        }
    }
}
