// Stand-in for the client library's kind of a review comment: a plain comment, a question or a
// change request.
namespace Codice.CM.Common
{
    public enum CodeReviewCommentType
    {
        Comment,
        Question,
        ChangeRequest,
        Regular = Comment,
        RequestChange = ChangeRequest
    }
}
