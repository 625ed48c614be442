// Stand-in for the client library's listener of the review icons bar beside a diff: a click on a
// line's icon opens its thread; a click on a line with none starts a comment there.
namespace Codice.CM.Client.Differences.CodeReview
{
    public interface ICodeReviewIconsBarListener
    {
        void OnCommentIconClicked(int line, long commentId);
        void OnLineClicked(int line);
    }
}
