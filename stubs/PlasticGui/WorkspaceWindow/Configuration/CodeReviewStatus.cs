// Stand-in for the GUI library's code review status filter: the review statuses a view shows, as flags.
using System;

namespace PlasticGui.WorkspaceWindow.Configuration
{
    [Flags]
    public enum CodeReviewStatus
    {
        None = 0,
        UnderReview = 1,
        ToBeReviewed = 2,
        Reviewed = 4,
        Default = UnderReview | ToBeReviewed | Reviewed
    }
}
