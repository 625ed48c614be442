// Stands in for the client library's revision: one item's content in a changeset (type, size, item id, the changeset's owner, date and comment).
namespace Codice.CM.Common
{
    public enum EnumRevisionType
    {
        enTextFile,
        enBinaryFile,
        enDirectory,
        enSymLink,
        // An entry of an item's history that holds a file's content (it can be diffed and annotated).
        ItemRevision,
        Text = enTextFile
    }

    public class RevisionInfo : RepObjectInfo
    {
        public EnumRevisionType Type { get; set; }
        public long ItemId { get; set; }
        public long ChangesetId { get; set; }
        public long BranchId { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        // a workspace revision with local changes not checked in yet
        public bool CheckedOut { get; set; }

        /// <summary>
        /// The changeset that made this revision, as the GUI code names it.
        /// </summary>
        public long Changeset { get { return ChangesetId; } }
    }
}
