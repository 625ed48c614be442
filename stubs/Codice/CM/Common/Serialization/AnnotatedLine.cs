// Stands in for the client library's annotation of one line: the changeset that last changed it.
namespace Codice.CM.Common.Serialization
{
    public class AnnotatedLine
    {
        // 1-based
        public int LineNumber { get; set; }
        public ChangesetInfo Changeset { get; set; }
        public string BranchName { get; set; }
    }
}
