// Stands in for the GUI library's loading of an item's history from the stand-in server: each
// changeset, on any branch, that brought a new content of the path or removed it, newest first.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.HistoryView
{
    public static class LoadItemHistory
    {
        public static List<ChangesetInfo> ForPath(RepositorySpec repSpec, string cmPath)
        {
            RepositoryData data = Store.Load(repSpec);
            List<ChangesetInfo> result = new List<ChangesetInfo>();

            foreach (ChangesetInfo changeset in data.Changesets.OrderByDescending(c => c.ChangesetId))
            {
                RevisionInfo revision = Revisions.Get(data, changeset.ChangesetId, cmPath);
                RevisionInfo parentRevision = Revisions.Get(data, changeset.ParentId, cmPath);

                if (revision != null && revision.ChangesetId == changeset.ChangesetId)
                    result.Add(Fill(new HistoryRevision
                    {
                        Type = revision.Type == EnumRevisionType.enDirectory ?
                            EnumRevisionType.enDirectory : EnumRevisionType.ItemRevision,
                        Revision = revision
                    }, data, changeset));
                else if (revision == null && parentRevision != null)
                    result.Add(Fill(new RemovedRealizationInfo(), data, changeset));
            }

            return result;
        }

        static ChangesetInfo Fill(ChangesetInfo entry, RepositoryData data, ChangesetInfo changeset)
        {
            BranchInfo branch = data.Branches.FirstOrDefault(b => b.Id == changeset.BranchId);

            entry.Id = changeset.Id;
            entry.GUID = changeset.GUID;
            entry.ChangesetId = changeset.ChangesetId;
            entry.BranchId = changeset.BranchId;
            entry.ParentId = changeset.ParentId;
            entry.BranchName = branch == null ? changeset.BranchName : branch.Name;
            entry.Owner = changeset.Owner;
            entry.UtcTimeStamp = changeset.UtcTimeStamp;
            entry.Comment = changeset.Comment;
            entry.RepId = changeset.RepId;
            return entry;
        }
    }
}
