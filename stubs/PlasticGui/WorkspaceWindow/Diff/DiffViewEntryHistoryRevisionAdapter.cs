// Stands in for the GUI library's adapter from an entry of an item's history to the revision
// that the diff and annotate views load.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class DiffViewEntryHistoryRevisionAdapter
    {
        // null for no entry (the side before the item existed)
        public static RevisionInfo BuildRevisionInfo(HistoryRevision historyRevision, long itemId)
        {
            if (historyRevision == null)
                return null;

            RevisionInfo revision = historyRevision.Revision;

            return new RevisionInfo
            {
                Id = revision.Id,
                ItemId = itemId,
                ChangesetId = historyRevision.ChangesetId,
                BranchId = historyRevision.BranchId,
                RepId = revision.RepId,
                Hash = revision.Hash,
                Size = revision.Size,
                Type = revision.Type,
                Owner = historyRevision.Owner,
                UtcTimeStamp = historyRevision.UtcTimeStamp,
                Comment = historyRevision.Comment
            };
        }
    }
}
