// Stand-in for the GUI library's questions about a line comment's thread: whether it has replies,
// and whether one of them is discarded.
using System.Collections.Generic;
using System.Linq;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments
{
    public static class HasCommentReply
    {
        public static bool Any(long commentId, List<CodeReviewCommentIndented> comments)
        {
            return comments.Any(c => c.Comment.ParentId == commentId);
        }

        public static bool AnyDiscarded(long commentId, List<CodeReviewCommentIndented> comments)
        {
            return comments.Any(c => c.Comment.ParentId == commentId && c.Comment.IsDiscarded);
        }
    }

    public static class IsCommentSelected
    {
        public static bool For(long commentId, long selectedCommentId)
        {
            return selectedCommentId != -1 && commentId == selectedCommentId;
        }
    }
}
