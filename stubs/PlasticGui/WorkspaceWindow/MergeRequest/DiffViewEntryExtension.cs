// Stand-in for the GUI library's revision a review comment on a diff view entry goes to: the
// newer side's, or the older one's for a deleted item.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public static class DiffViewEntryExtension
    {
        public static long GetRevisionId(DiffViewEntry entry)
        {
            if (entry == null)
                return -1;

            RevisionInfo revision = entry.Right.Revision ?? entry.Left.Revision;
            return revision == null ? -1 : revision.Id;
        }
    }
}
