// Stand-in for the GUI library's server side of the line comments column: add a comment on the
// selected line, reply, edit, delete and discard. Each reloads the comments when done.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments
{
    public interface IReviewCommentOperations
    {
        void AddComment(string text, CodeReviewCommentType type, IProgressControls progressControls);
        void ReplyComment(
            CodeReviewCommentInfo parent, string text, CodeReviewCommentType type,
            IProgressControls progressControls);
        void EditComment(
            CodeReviewCommentInfo comment, string text, CodeReviewCommentType type,
            IProgressControls progressControls);
        void DeleteComment(CodeReviewCommentInfo comment, IProgressControls progressControls);
        void DiscardComment(CodeReviewCommentInfo comment, IProgressControls progressControls);
        void CancelNewComment();
    }
}
