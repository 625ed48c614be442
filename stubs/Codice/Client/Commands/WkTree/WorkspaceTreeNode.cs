// Stand-in for the client library's controlled workspace item: the loaded revision of a file
// (its content, the changeset that brought it, that changeset's branch and author).
using Codice.CM.Common;

namespace Codice.Client.Commands.WkTree
{
    public class WorkspaceTreeNode
    {
        public string Path { get; set; }
        public string Hash { get; set; }
        public long ChangesetId { get; set; }
        public string BranchName { get; set; }
        public string Owner { get; set; }
        public RepositorySpec RepSpec { get; set; }
        public bool IsBinary { get; set; }
        // set when the node is an xlink
        public Codice.Client.BaseCommands.XLinkCmdImpl.Xlink Xlink { get; set; }

        // empty for the workspace root
        public string Name
        {
            get { return Path == "/" ? string.Empty : System.IO.Path.GetFileName(Path); }
        }

        public WorkspaceTreeNode Parent
        {
            get
            {
                if (Path == "/")
                    return null;

                string parent = Path.Substring(0, Path.LastIndexOf('/'));
                return new WorkspaceTreeNode { Path = parent == string.Empty ? "/" : parent, RepSpec = RepSpec };
            }
        }

        public RevisionInfo RevInfo
        {
            get
            {
                return new RevisionInfo
                {
                    Hash = Hash,
                    ChangesetId = ChangesetId,
                    Type = IsBinary ? EnumRevisionType.enBinaryFile : EnumRevisionType.enTextFile
                };
            }
        }
    }
}
