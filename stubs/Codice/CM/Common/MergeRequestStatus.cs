// Stand-in for the client library's merge request and code review states.
namespace Codice.CM.Common
{
    public enum MergeRequestStatus
    {
        None,
        Undefined,
        Draft,
        Open,
        Published = Open,
        WaitingResponse,
        InProgress,
        Approved,
        ChangesRequested,
        Closed,
        Abandoned,
        Merged
    }

    public enum CodeReviewStatus
    {
        UnderReview,
        Reviewed,
        ReworkRequired,
        Pending,
        Approved,
        Rejected,
        Commented,
        VoteRequired,
        NotDecided
    }
}
