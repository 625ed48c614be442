// Stand-in for the client library's controlled workspace item: the loaded revision of a file
// (its content, the changeset that brought it, that changeset's branch and author).
namespace Codice.Client.Commands.WkTree
{
    public class WorkspaceTreeNode
    {
        public string Path { get; set; }
        public string Hash { get; set; }
        public long ChangesetId { get; set; }
        public string BranchName { get; set; }
        public string Owner { get; set; }
    }
}
