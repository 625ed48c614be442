// Stand-in for the GUI library's operations of the panel shown when a comment is on an older
// revision than the branch's: view the commented revision with its comments, view the branch's
// last revision, or diff the two.
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public class DiffNewerRevisionsInBranchPanelOperations
    {
        public interface IPanel
        {
            void DisableButtons();
            void EnableButtons();
            void SelectViewRevisionWithCommentsButton();
        }

        public interface IViewRevision
        {
            void ViewRevisionWithComments(DiffViewEntry entry, int line, long commentId);
            void DiffWithHead(DiffViewEntry entry, int line);
            void ViewHead(DiffViewEntry entry, int line);
        }

        public DiffNewerRevisionsInBranchPanelOperations(
            BranchResolver brResolver, IViewRevision viewRevision, IPanel panel)
        {
            mViewRevision = viewRevision;
            mPanel = panel;
        }

        // headEntry is the item's entry in the branch's diffs; commented, its revision that the
        // comment is on.
        public void SetRevisions(DiffViewEntry headEntry, RevisionInfo commented, int line, long commentId)
        {
            mHeadEntry = headEntry;
            mCommented = commented;
            mLine = line;
            mCommentId = commentId;

            mPanel.EnableButtons();
            mPanel.SelectViewRevisionWithCommentsButton();
        }

        public void ViewRevisionWithComments()
        {
            if (mHeadEntry == null)
                return;

            mViewRevision.ViewRevisionWithComments(
                new DiffViewEntry(mHeadEntry.RepSpec, mHeadEntry.Path, null, mCommented), mLine, mCommentId);
        }

        public void ViewLastInBranch()
        {
            if (mHeadEntry == null)
                return;

            mViewRevision.ViewHead(
                new DiffViewEntry(mHeadEntry.RepSpec, mHeadEntry.Path, null, mHeadEntry.Right.Revision), mLine);
        }

        public void ViewDiffWithHead()
        {
            if (mHeadEntry == null)
                return;

            mViewRevision.DiffWithHead(
                new DiffViewEntry(mHeadEntry.RepSpec, mHeadEntry.Path, mCommented, mHeadEntry.Right.Revision), mLine);
        }

        DiffViewEntry mHeadEntry;
        RevisionInfo mCommented;
        int mLine;
        long mCommentId;

        readonly IViewRevision mViewRevision;
        readonly IPanel mPanel;
    }
}
