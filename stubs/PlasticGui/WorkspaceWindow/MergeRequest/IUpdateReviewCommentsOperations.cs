// Stand-in for the GUI library's reload of the line comments when a review shows other content:
// the comments of an entry's revision, or of one revision with a line and comment to select.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public interface IUpdateReviewCommentsOperations
    {
        void UpdateReviewComments(DiffViewEntry entry);
        void UpdateCommentsForRevision(long revisionId, int line, long commentId);
    }
}
