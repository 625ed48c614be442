/*
 * Keeps the diff entry under review and an optional pending action, and decides how comments are
 * refreshed after the diff view gets its differences. Run posts RunAction to the UI dispatcher at
 * Render priority. RunAction executes the pending action if there is one, which updates comments
 * for a revision at a line and comment and then scrolls to that line. Otherwise it does a general
 * comments update for the current entry. Setting a different current entry drops the pending
 * action, so it cannot be applied to the wrong entry.
 */
using Codice.CM.Common;

using Avalonia.Threading;

using AppUiFramework.Threading;

using XDiffGui;
using PlasticAvalonia.Diff;
using PlasticGui.WorkspaceWindow.MergeRequest;
using MergeReqOperations = PlasticGui.WorkspaceWindow.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    internal class UpdateReviewComments : IRunAfterSetDifferencesInfo
    {
        internal DiffViewEntry CurrentEntry { get { return mCurrentEntry; } }

        internal UpdateReviewComments(IUpdateReviewCommentsOperations updateReviewCommentsOperations)
        {
            mUpdateReviewCommentsOperations = updateReviewCommentsOperations;
        }

        internal void SetCurrentEntry(DiffViewEntry entry)
        {
            // Setting the same entry again keeps the pending action. Any other entry clears it.
            if (entry != mCurrentEntry)
                mUpdateReviewCommentsAction = null;

            mCurrentEntry = entry;
        }

        /// <summary>
        /// Should be set after SetCurrentEntry for the same entry, because a later change of entry
        /// clears it.
        /// </summary>
        internal void SetUpdateReviewCommentsAction(UpdateReviewCommentsAction updateReviewCommentsAction)
        {
            mUpdateReviewCommentsAction = updateReviewCommentsAction;
        }

        /// <summary>
        /// The pending action is not cleared after it runs, so the next Run repeats it until the
        /// entry changes or the action is replaced.
        /// </summary>
        internal void RunAction()
        {
            if (mUpdateReviewCommentsAction != null)
            {
                mUpdateReviewCommentsAction.Execute(
                    mUpdateReviewCommentsOperations);

                return;
            }

            // With no pending action, falls back to updating comments for the whole current entry,
            // which may be null.
            mUpdateReviewCommentsOperations.UpdateReviewComments(mCurrentEntry);
        }

        void IRunAfterSetDifferencesInfo.Run()
        {
            // Deferred through the dispatcher at Render priority, so RunAction runs later on the
            // UI thread rather than inside the caller.
            PlasticDispatcher.Post(() => this.RunAction(), DispatcherPriority.Render);
        }

        /// <summary>
        /// Holds everything needed to refresh one comment position and then scroll the viewer to
        /// it.
        /// </summary>
        internal class UpdateReviewCommentsAction
        {
            internal UpdateReviewCommentsAction(
                DiffViewer diffViewer,
                DiffViewEntry entry,
                int line, 
                long commentId,
                ScrollMergeRequestWindowDiffViewer.EntryType contributorToScroll)
            {
                mDiffViewer = diffViewer;
                mEntry = entry;
                mLine = line;
                mCommentId = commentId;
                mContributorToScroll = contributorToScroll;
            }

            internal void Execute(IUpdateReviewCommentsOperations updateReviewCommentsOperations)
            {
                // Comments are updated before scrolling. The scroll uses the same line and,
                // through ToEntryLine, lands 5 lines higher, clamped at 0.
                updateReviewCommentsOperations.UpdateCommentsForRevision(
                    MergeReqOperations.DiffViewEntryExtension.GetRevisionId(mEntry),
                    mLine,
                    mCommentId);

                ScrollMergeRequestWindowDiffViewer.ToEntryLine(
                    mDiffViewer,
                    mEntry,
                    mLine,
                    mContributorToScroll);
            }

            readonly DiffViewer mDiffViewer;
            readonly long mCommentId;
            readonly int mLine;
            readonly DiffViewEntry mEntry;
            readonly ScrollMergeRequestWindowDiffViewer.EntryType mContributorToScroll;
        }

        private UpdateReviewCommentsAction mUpdateReviewCommentsAction;

        DiffViewEntry mCurrentEntry;

        readonly IUpdateReviewCommentsOperations mUpdateReviewCommentsOperations;
    }
}
