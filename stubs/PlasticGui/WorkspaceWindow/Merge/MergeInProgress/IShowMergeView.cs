// Stand-in for the GUI library's contract of what shows a merge left in progress in a workspace
// (from its pending merge link), or learns that the link is gone.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge.MergeInProgress
{
    public interface IShowMergeView
    {
        void MergeLinkNotFound();

        void ForPendingMergeLink(
            RepositorySpec repSpec,
            MergeType pendingLinkMergeType,
            ChangesetInfo srcChangeset,
            ChangesetInfo baseChangeset);
    }
}
