// Stand-in for the GUI library's contract of the reviewers panel of a review window.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.Conversation
{
    public interface IReviewersPanelOperations
    {
        void AddReviewer();
        void RemoveReviewer(SEID reviewer);
        void ReRequestReview(SEID reviewer);
    }
}
