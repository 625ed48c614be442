// Stands in for the client library's annotation of one line: the changeset that last changed it.
namespace Codice.CM.Common.Serialization
{
    public class AnnotatedLine
    {
        // 1-based
        public int LineNumber { get; set; }
        // null for a line changed in the workspace and not checked in yet
        public ChangesetInfo Changeset { get; set; }
        public string BranchName { get; set; }
    }
}
