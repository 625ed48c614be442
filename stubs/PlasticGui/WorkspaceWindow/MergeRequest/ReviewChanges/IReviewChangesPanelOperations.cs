// Stand-in for the GUI library's operations the review changes panel asks of its window's
// controller: the comments view to drive, whether a workspace change concerns the review, and a
// reload of the comments.
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges
{
    public interface IReviewChangesPanelOperations
    {
        void SetCommentsView(CommentViewOperations.ICommentsView commentsView);
        bool NeedsToBeUpdated(RepositorySpec repSpec, long workingBrId);
        void LoadComments();
    }
}
