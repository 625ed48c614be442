// Stands in for the GUI library's differences of an item between two trees of a repository.
namespace PlasticGui.WorkspaceWindow.Diff
{
    public class FileDifference
    {
        public enum DifferenceType
        {
            Added,
            Deleted,
            Changed
        }

        public string Path { get; private set; }
        public DifferenceType Type { get; private set; }

        /// <summary>
        /// Content hashes in the store; null on the side where the item does not exist.
        /// </summary>
        public string SourceHash { get; private set; }
        public string DestinationHash { get; private set; }

        /// <summary>
        /// The changesets the two sides come from; -1 when a side is not a changeset's (a
        /// shelve's, a workspace's).
        /// </summary>
        public long SourceChangesetId { get; set; } = -1;
        public long DestinationChangesetId { get; set; } = -1;

        public FileDifference(string path, string sourceHash, string destinationHash)
        {
            Path = path;
            SourceHash = sourceHash;
            DestinationHash = destinationHash;
            Type = sourceHash == null ? DifferenceType.Added :
                destinationHash == null ? DifferenceType.Deleted : DifferenceType.Changed;
        }
    }
}
