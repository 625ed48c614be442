// Stand-in for the GUI library's state of a review window shared by its changes panel and its
// operations: the changeset whose diffs are shown, -1 while the entire branch is.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public class CodeReviewState
    {
        public long CurrentChangesetId { get { return mCurrentChangesetId; } }

        public void SetCurrentChangesetId(RepObjectInfo shownObject)
        {
            ChangesetInfo changeset = shownObject as ChangesetInfo;
            mCurrentChangesetId = changeset == null ? -1 : changeset.ChangesetId;
        }

        long mCurrentChangesetId = -1;
    }
}
