// Stand-in for the GUI library's controller of a review window, its review changes side: the line
// comments of the revision shown (icons, threads of a line, a new comment), written to the
// stand-in server, and whether a workspace change concerns the review.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public partial class CodeReviewOperations :
        IReviewChangesPanelOperations,
        IUpdateReviewCommentsOperations,
        ICodeReviewIconsBarListener,
        IReviewCommentOperations
    {
        void IReviewChangesPanelOperations.SetCommentsView(CommentViewOperations.ICommentsView commentsView)
        {
            mCommentsView = commentsView;
        }

        // A new changeset on the reviewed branch changes what the review shows.
        bool IReviewChangesPanelOperations.NeedsToBeUpdated(RepositorySpec repSpec, long workingBrId)
        {
            return mReviewInfo != null && mReviewInfo.TargetType == ObjectType.Branch &&
                mReviewInfo.TargetId == workingBrId && Equals(mRepSpec, repSpec);
        }

        // The line shown keeps its view, with its comments as they are now.
        void IReviewChangesPanelOperations.LoadComments()
        {
            if (mCurrentRevisionId == -1 || mReviewInfo == null)
                return;

            long revisionId = mCurrentRevisionId;
            List<CodeReviewCommentInfo> comments = null;

            RunOnServer(() => comments = ReadLineComments(revisionId), () =>
            {
                if (revisionId != mCurrentRevisionId)
                    return;

                mLineComments = comments;
                mWindow.ShowIcons(LineIndexedCodeReviewIcons.Build(comments));

                if (mCurrentLine >= 0)
                    mWindow.UpdateCurrentLineComments(GetThreads(mCurrentLine));
            });

            LoadReviewDetails();
        }

        void IUpdateReviewCommentsOperations.UpdateReviewComments(DiffViewEntry entry)
        {
            mCurrentLine = -1;
            mCurrentRevisionId = DiffViewEntryExtension.GetRevisionId(entry);

            if (entry == null)
            {
                mWindow.CleanIcons();
                mWindow.ShowNoComments();
                return;
            }

            if (mCurrentRevisionId == -1)
            {
                mWindow.CleanIcons();
                mWindow.HideIconsBar();
                mWindow.ShowNoCommentsSupported(PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewCommentsNotSupported));
                return;
            }

            mWindow.ShowIconsBar();
            LoadLineComments(mCurrentRevisionId, -1, -1);
        }

        void IUpdateReviewCommentsOperations.UpdateCommentsForRevision(long revisionId, int line, long commentId)
        {
            mCurrentRevisionId = revisionId;
            LoadLineComments(revisionId, line, commentId);
        }

        void ICodeReviewIconsBarListener.OnCommentIconClicked(int line, long commentId)
        {
            if (IsCanceledByUnsavedComment())
                return;

            ShowLine(line, commentId);
        }

        // A line with no comments gets a new one to write.
        void ICodeReviewIconsBarListener.OnLineClicked(int line)
        {
            if (mCurrentRevisionId == -1 || IsCanceledByUnsavedComment())
                return;

            mCurrentLine = line;

            List<CodeReviewCommentIndented> threads = GetThreads(line);
            threads.Add(new CodeReviewCommentIndented(new CodeReviewCommentInfo
            {
                RevisionId = mCurrentRevisionId,
                LocationSpec = CodeReviewCommentLocationSpec.FromLine(line),
                Type = CodeReviewCommentType.Comment,
                Owner = new SEID(GetCurrentUser()),
                UtcTimeStamp = DateTime.UtcNow
            }, 0));

            mWindow.ShowLineComments(line, 0, threads, new SEID(GetCurrentUser()));
            mWindow.SetIconAsSelected(line);
        }

        void IReviewCommentOperations.AddComment(
            string text, CodeReviewCommentType type, IProgressControls progressControls)
        {
            long revisionId = mCurrentRevisionId;
            string location = CodeReviewCommentLocationSpec.FromLine(mCurrentLine);

            WriteAndReload(progressControls, () =>
            {
                RevisionInfo revision = Plastic.API.GetRevisionInfo(mRepSpec, revisionId);
                return StandInServer.Reviews.AddLineComment(mRepSpec, mReviewInfo.Id, GetCurrentUser(), text, 0,
                    revisionId, revision == null ? -1 : revision.ChangesetId, location, type).Id;
            });
        }

        void IReviewCommentOperations.ReplyComment(
            CodeReviewCommentInfo parent, string text, CodeReviewCommentType type,
            IProgressControls progressControls)
        {
            WriteAndReload(progressControls, () => StandInServer.Reviews.AddLineComment(
                mRepSpec, mReviewInfo.Id, GetCurrentUser(), text, parent.Id,
                parent.RevisionId, parent.ChangesetId, parent.LocationSpec, type).Id);
        }

        void IReviewCommentOperations.EditComment(
            CodeReviewCommentInfo comment, string text, CodeReviewCommentType type,
            IProgressControls progressControls)
        {
            WriteAndReload(progressControls, () =>
            {
                StandInServer.Reviews.EditLineComment(mRepSpec, comment.Id, GetCurrentUser(), text, type);
                return comment.Id;
            });
        }

        void IReviewCommentOperations.DeleteComment(
            CodeReviewCommentInfo comment, IProgressControls progressControls)
        {
            WriteAndReload(progressControls, () =>
            {
                StandInServer.Reviews.DeleteComment(mRepSpec, comment.Id, GetCurrentUser());
                return -1;
            });
        }

        void IReviewCommentOperations.DiscardComment(
            CodeReviewCommentInfo comment, IProgressControls progressControls)
        {
            WriteAndReload(progressControls, () =>
            {
                StandInServer.Reviews.DiscardComment(mRepSpec, comment.Id);
                return comment.Id;
            });
        }

        void IReviewCommentOperations.CancelNewComment()
        {
            ShowLine(mCurrentLine, -1);
        }

        bool IsCanceledByUnsavedComment()
        {
            bool cancel;
            mWindow.HandleUnsavedComment(out cancel);
            return cancel;
        }

        // The line's threads with the given comment selected; with none, what the file has.
        void ShowLine(int line, long commentId)
        {
            mCurrentLine = line;
            List<CodeReviewCommentIndented> threads = GetThreads(line);

            if (line < 0 || threads.Count == 0)
            {
                mCurrentLine = -1;
                ShowNoLineComments();
                return;
            }

            mWindow.ShowLineComments(line, commentId, threads, new SEID(GetCurrentUser()));
            mWindow.SetIconAsSelected(line);
        }

        void ShowNoLineComments()
        {
            if (mLineComments.Count == 0)
                mWindow.ShowNoCommentsForFile();
            else
                mWindow.ShowNoCommentsToShow();
        }

        List<CodeReviewCommentIndented> GetThreads(int line)
        {
            return CodeReviewCommentIndented.BuildThreads(mLineComments.Where(
                c => CodeReviewCommentLocationSpec.GetLine(c) == line));
        }

        void LoadLineComments(long revisionId, int line, long commentId)
        {
            if (revisionId == -1 || mReviewInfo == null)
                return;

            List<CodeReviewCommentInfo> comments = null;

            RunOnServer(() => comments = ReadLineComments(revisionId),
            () =>
            {
                if (revisionId != mCurrentRevisionId)
                    return;

                mLineComments = comments;
                mWindow.ShowIcons(LineIndexedCodeReviewIcons.Build(comments));
                ShowLine(line, commentId);
            });
        }

        // The comment written is shown on its line once the comments are read again.
        void WriteAndReload(IProgressControls progressControls, Func<long> write)
        {
            long commentId = -1;
            int line = mCurrentLine;
            long revisionId = mCurrentRevisionId;

            RunAndReload(progressControls, () => { commentId = write(); }, () =>
            {
                if (mCommentsView != null)
                    mCommentsView.UpdateCommentsButtonsStatus(true);

                LoadLineComments(revisionId, line, commentId);
            });
        }

        List<CodeReviewCommentInfo> ReadLineComments(long revisionId)
        {
            long reviewId = mReviewInfo.Id;
            StandInServer.RepositoryData data = StandInServer.Store.Load(mRepSpec);

            return data.ReviewComments
                .Where(c => c.ReviewId == reviewId && c.RevisionId == revisionId && c.Location != null)
                .Select(c => ToCommentInfo(c, data.Info.Id)).ToList();
        }

        static CodeReviewCommentInfo ToCommentInfo(StandInServer.ReviewCommentData data, long repId)
        {
            return new CodeReviewCommentInfo
            {
                Id = data.Id,
                RepId = repId,
                ReviewId = data.ReviewId,
                ParentId = data.ParentId,
                RevisionId = data.RevisionId,
                ChangesetId = data.ChangesetId,
                LocationSpec = data.Location,
                Type = data.Type,
                AppliedInChangesetId = data.AppliedInChangesetId,
                IsDiscarded = data.IsDiscarded,
                Owner = new SEID(data.Owner),
                Comment = data.Text,
                UtcTimeStamp = data.Date
            };
        }

        long mCurrentRevisionId = -1;
        int mCurrentLine = -1;
        List<CodeReviewCommentInfo> mLineComments = new List<CodeReviewCommentInfo>();
        CommentViewOperations.ICommentsView mCommentsView;
    }
}
