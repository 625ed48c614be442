// Stand-in for the client library's entry of a diff view: one item's path with the revision on
// each side (left, the older; right, the newer); the side where the item doesn't exist has none.
namespace Codice.CM.Common
{
    public class DiffViewEntry
    {
        public class Contributor
        {
            public RevisionInfo Revision { get; private set; }
            // "rev:<path>#cs:<changeset>", or null with no revision
            public string RevSpec { get; private set; }
            public string Hash { get; private set; }

            public Contributor(RevisionInfo revision, string path)
            {
                Revision = revision;

                if (revision == null)
                    return;

                RevSpec = string.Format("rev:{0}#cs:{1}", path, revision.ChangesetId);
                Hash = revision.Hash;
            }
        }

        public RepositorySpec RepSpec { get; private set; }
        public string Path { get; private set; }
        public Contributor Left { get; private set; }
        public Contributor Right { get; private set; }

        public DiffViewEntry(RepositorySpec repSpec, string path, RevisionInfo left, RevisionInfo right)
        {
            RepSpec = repSpec;
            Path = path;
            Left = new Contributor(left, path);
            Right = new Contributor(right, path);
        }

        // An added or deleted item: only one side has content.
        public bool IsSingleContributor()
        {
            return Left.Revision == null || Right.Revision == null;
        }
    }
}
