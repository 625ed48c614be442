/*
 * Decides which refresh of review comments follows once a diff's differences have been set. It
 * keeps the current entry and an optional pending action. When run with an action, it updates
 * comments for a given revision line and comment and then scrolls the viewer to that line. Without
 * an action, it updates comments for the current entry. Run defers all of this to the UI
 * dispatcher.
 */
using Avalonia.Threading;

using XDiffGui;

using Codice.CM.Common;

using AppUiFramework.Threading;

using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticAvalonia.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    internal class UpdateReviewComments : IRunAfterSetDifferencesInfo
    {
        internal DiffViewEntry CurrentEntry { get { return mCurrentEntry; } }

        internal UpdateReviewComments(
            IUpdateReviewCommentsOperations updateReviewCommentsOperations)
        {
            mUpdateReviewCommentsOperations = updateReviewCommentsOperations;
        }

        internal void SetCurrentEntry(DiffViewEntry entry)
        {
            mCurrentEntry = entry;
            // Changing the entry drops any pending action, so SetUpdateReviewCommentsAction must
            // be called after SetCurrentEntry to take effect.
            mUpdateReviewCommentsAction = null;
        }

        internal void SetUpdateReviewCommentsAction(UpdateReviewCommentsAction updateReviewCommentsAction)
        {
            mUpdateReviewCommentsAction = updateReviewCommentsAction;
        }

        internal void RunAction()
        {
            // The action is not cleared after it runs, so it repeats on every run until the entry
            // changes or a new action is set.
            if (mUpdateReviewCommentsAction != null)
            {
                mUpdateReviewCommentsAction.Execute(mUpdateReviewCommentsOperations);
                return;
            }

            mUpdateReviewCommentsOperations.UpdateReviewComments(mCurrentEntry);
        }

        void IRunAfterSetDifferencesInfo.Run()
        {
            // Posted at Render priority rather than run inline, so RunAction executes later on the
            // UI thread.
            PlasticDispatcher.Post(RunAction, DispatcherPriority.Render);
        }

        internal class UpdateReviewCommentsAction
        {
            internal UpdateReviewCommentsAction(
                DiffViewer diffViewer,
                DiffViewEntry entry,
                int line,
                long commentId,
                ScrollCodeReviewWindowDiffViewer.EntryType contributorToScroll)
            {
                mDiffViewer = diffViewer;
                mEntry = entry;
                mLine = line;
                mCommentId = commentId;
                mContributorToScroll = contributorToScroll;
            }

            internal void Execute(IUpdateReviewCommentsOperations updateReviewCommentsOperations)
            {
                // Comments are updated before the viewer scrolls to the line.
                updateReviewCommentsOperations.UpdateCommentsForRevision(
                    mEntry.GetRevisionId(), mLine, mCommentId);

                ScrollCodeReviewWindowDiffViewer.ToEntryLine(
                    mDiffViewer, mEntry, mLine, mContributorToScroll);
            }

            readonly DiffViewer mDiffViewer;
            readonly long mCommentId;
            readonly int mLine;
            readonly DiffViewEntry mEntry;
            readonly ScrollCodeReviewWindowDiffViewer.EntryType mContributorToScroll;
        }

        DiffViewEntry mCurrentEntry;
        UpdateReviewCommentsAction mUpdateReviewCommentsAction;
        readonly IUpdateReviewCommentsOperations mUpdateReviewCommentsOperations;
    }
}
