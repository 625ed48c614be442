// Stands in for the client library's entries of an item's history: a revision of the item in the
// changeset that brought it (branch, owner, date, comment), or the changeset that removed it.
namespace Codice.CM.Common
{
    public class HistoryRevision : ChangesetInfo
    {
        // ItemRevision for a file's content, enDirectory for a directory
        public EnumRevisionType Type { get; set; }
        public RevisionInfo Revision { get; set; }
    }

    public class RemovedRealizationInfo : ChangesetInfo
    {
    }
}
