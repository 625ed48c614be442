// Stand-in for the client library's code review comment: who wrote it, when, and its text.
namespace Codice.CM.Common
{
    public class CodeReviewCommentInfo : RepObjectInfo
    {
        public long ReviewId { get; set; }
    }
}
