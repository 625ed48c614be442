// Stand-in for the client library's code review comment: who wrote it, when, and its text; a line
// comment also names the revision and line it is on, its kind and the changeset that applied it.
namespace Codice.CM.Common
{
    public class CodeReviewCommentInfo : RepObjectInfo
    {
        public long ReviewId { get; set; }
        public long ParentId { get; set; }
        public long RevisionId { get; set; }
        public long ChangesetId { get; set; }
        // zero-based line as text; empty for a comment on no line
        public string LocationSpec { get; set; }
        public CodeReviewCommentType Type { get; set; }
        // -1 while the change it asks for is applied in no changeset
        public long AppliedInChangesetId { get; set; } = -1;
        public bool IsDiscarded { get; set; }
    }
}
