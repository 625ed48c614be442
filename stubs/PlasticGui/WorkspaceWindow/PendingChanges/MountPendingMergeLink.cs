// Stand-in for the GUI library's row of the pending merge links table: a link with the
// repository of the mount it belongs to.
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class MountPendingMergeLink
    {
        public RepositorySpec RepSpec { get; private set; }
        public PendingMergeLink PendingMergeLink { get; private set; }

        public MountPendingMergeLink(RepositorySpec repSpec, PendingMergeLink pendingMergeLink)
        {
            RepSpec = repSpec;
            PendingMergeLink = pendingMergeLink;
        }

        public string GetPendingMergeLinkText()
        {
            return string.Format("{0} from cs:{1}@{2}",
                PendingMergeLink.MergeType, PendingMergeLink.SourceChangesetId, RepSpec);
        }
    }
}
