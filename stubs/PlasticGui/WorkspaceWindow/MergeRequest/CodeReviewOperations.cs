// Stand-in for the GUI library's controller of a code review or merge request window: it loads
// the review from the server and hands it to the window, and runs the window's header, reviewer
// and review status actions on the server.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using PlasticGui.WorkspaceWindow.Security;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public partial interface IMergeRequestWindow
    {
        void SetReviewInfo(
            int reviewStatusId,
            CodeReviewStatus? currentReviewerStatus,
            List<Reviewer> reviewers,
            bool isReviewRequired);

        void SetMergeInfo(
            bool isMergeRequest,
            MergeRequestStatus status,
            BranchInfo reviewedBranch,
            BranchInfo baseBranch,
            bool hasConflicts,
            bool isCurrentUserAdmin,
            bool isBranchHidden);

        void SetAllAvailableUsers(SecurityMember[] users);

        void ShowConversation(List<ConversationComment> comments, ResolvedUser currentUser);

        UserGroupData AskForUser(RepositorySpec repSpec);
    }

    public partial interface IConversationDetailsPanelOperations
    {
        void AddComment(string text, IProgressControls progressControls, System.Action afterAction);
        void AddReplyComment(
            string text, CodeReviewCommentInfo parent, IProgressControls progressControls, System.Action afterAction);
        void Edit(CodeReviewCommentInfo comment, IProgressControls progressControls);
        void Delete(CodeReviewCommentInfo comment);
        void CloseMergeRequest(string text, IProgressControls progressControls, System.Action afterAction);
        void ReopenMergeRequest(string text, IProgressControls progressControls, System.Action afterAction);
        void ConvertToDraft(string text, IProgressControls progressControls, System.Action afterAction);
        void MarkAsOpen(string text, IProgressControls progressControls, System.Action afterAction);
    }

    public interface ICompletedMergeRequestStatusPanelOperations
    {
        void HideBranch();
    }

    public partial interface IHeaderPanelOperations
    {
        void ReloadReview();
    }

    public interface IStatusPanelOperations
    {
        void UpdateCurrentReviewerStatus(CodeReviewStatus status, string comment);
    }

    public class Reviewer
    {
        public CodeReviewerInfo Info { get; private set; }
        public string Name { get; private set; }
        public bool IsAuthor { get; private set; }

        public Reviewer(CodeReviewerInfo info, string name, bool isAuthor)
        {
            Info = info;
            Name = name;
            IsAuthor = isAuthor;
        }
    }

    public partial class CodeReviewOperations :
        IHeaderPanelOperations,
        IReviewersPanelOperations,
        IStatusPanelOperations,
        ICompletedMergeRequestStatusPanelOperations,
        IConversationDetailsPanelOperations,
        IEmailSubscriptionStatusOperations
    {
        public bool IsMergeRequest { get { return mReviewInfo != null && mReviewInfo.IsMergeRequest; } }
        public ReviewInfo ReviewInfo { get { return mReviewInfo; } }

        public CodeReviewOperations(
            GuiHelpEvents guiHelpEvents,
            IMergeRequestWindow window,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage)
        {
            mGuiHelpEvents = guiHelpEvents;
            mWindow = window;
            mProgressControls = progressControls;
            mGuiMessage = guiMessage;
        }

        public void Initialize(
            RepositorySpec repSpec,
            RepObjectInfo repObjectInfo,
            ReviewInfo reviewInfo,
            IRefreshableView codeReviewsViewRefresher)
        {
            mRepSpec = repSpec;
            mRepObjectInfo = repObjectInfo;
            mReviewInfo = reviewInfo;
            mCodeReviewsViewRefresher = codeReviewsViewRefresher;
        }

        public void LoadReview()
        {
            LoadReviewDetails();

            ReviewInfo review = null;
            string currentUser = null;
            BranchInfo reviewedBranch = null;
            BranchInfo baseBranch = null;
            bool hasConflicts = false;
            bool isCurrentUserAdmin = false;
            SecurityMember[] users = null;
            List<StandInServer.ReviewCommentData> reviewComments = null;
            List<StandInServer.ReviewEventData> reviewEvents = null;
            StandInServer.RepositoryData data = null;

            RunOnServer(() =>
            {
                currentUser = CmConnection.Get().GetRemoteSEIDForServer(mRepSpec.Server).Data;
                data = StandInServer.Store.Load(mRepSpec);
                review = StandInServer.Reviews.Get(data, mReviewInfo.Id);
                reviewComments = data.ReviewComments.Where(c => c.ReviewId == review.Id).ToList();
                reviewEvents = data.ReviewEvents.Where(e => e.ReviewId == review.Id).ToList();

                if (review.TargetType == ObjectType.Branch)
                    reviewedBranch = data.Branches.FirstOrDefault(b => b.Id == review.TargetId);

                baseBranch = data.Branches.FirstOrDefault(b => b.Id == review.MergeDestinationBranchId);

                if (reviewedBranch != null && baseBranch != null)
                    hasConflicts = StandInServer.Reviews.HasMergeConflicts(data, reviewedBranch, baseBranch);

                isCurrentUserAdmin = StandInServer.License.IsAdmin(mRepSpec.Server, currentUser);
                users = SelectUserGroupDialogOperations.GetSecurityMembers(
                    mRepSpec.Server, EnumSecurityMembers.Users, string.Empty, true);
            },
            () =>
            {
                mReviewInfo = review;
                mWindow.SetAllAvailableUsers(users);

                List<ConversationComment> comments = new List<ConversationComment>();
                ConversationComment description = ConversationComment.FromReviewDescription(review);

                if (description != null)
                    comments.Add(description);

                comments.AddRange(ConversationComment.FromReviewComments(
                    reviewComments, review.RepId, data));
                comments.AddRange(ConversationComment.FromReviewEvents(reviewEvents, review.RepId));

                mWindow.ShowConversation(comments, new ResolvedUser(new SEID(currentUser), currentUser));

                CodeReviewerInfo current = review.Reviewers.FirstOrDefault(
                    r => !r.Reviewer.IsGroup && r.Reviewer.Data == currentUser);

                mWindow.SetReviewInfo(
                    review.StatusId,
                    current == null ? (CodeReviewStatus?)null : ToOwnStatus(current.Status),
                    review.Reviewers.Select(r => new Reviewer(
                        r, r.Reviewer.Data, r.Reviewer.Equals(review.Owner))).ToList(),
                    review.Reviewers.Count > 0);

                mWindow.SetMergeInfo(
                    review.IsMergeRequest,
                    review.MergeRequestStatus,
                    reviewedBranch,
                    baseBranch,
                    hasConflicts,
                    isCurrentUserAdmin,
                    reviewedBranch != null && reviewedBranch.IsHidden);
            });
        }

        // The changes shown are computed again too, with the branch's changesets as they are now.
        void IHeaderPanelOperations.ReloadReview()
        {
            LoadReview();

            if (mReviewWindow != null)
                mReviewWindow.Update(true);
        }

        void IReviewersPanelOperations.AddReviewer()
        {
            UserGroupData user = mWindow.AskForUser(mRepSpec);

            if (user == null)
                return;

            SEID reviewer = new SEID(user.Name, user.IsGroup);
            RunAndReload(() => StandInServer.Reviews.AddReviewer(mRepSpec, mReviewInfo.Id, reviewer));
        }

        void IReviewersPanelOperations.RemoveReviewer(SEID reviewer)
        {
            RunAndReload(() => StandInServer.Reviews.RemoveReviewer(mRepSpec, mReviewInfo.Id, reviewer));
        }

        void IReviewersPanelOperations.ReRequestReview(SEID reviewer)
        {
            RunAndReload(() => StandInServer.Reviews.ReRequestReview(mRepSpec, mReviewInfo.Id, reviewer));
        }

        void IStatusPanelOperations.UpdateCurrentReviewerStatus(CodeReviewStatus status, string comment)
        {
            RunAndReload(() => StandInServer.Reviews.SetReviewerStatus(
                mRepSpec, mReviewInfo.Id,
                CmConnection.Get().GetRemoteSEIDForServer(mRepSpec.Server).Data,
                FromOwnStatus(status), comment));
        }

        void ICompletedMergeRequestStatusPanelOperations.HideBranch()
        {
            if (mReviewInfo.TargetType != ObjectType.Branch)
                return;

            RunAndReload(() => StandInServer.Reviews.HideBranch(mRepSpec, mReviewInfo.TargetId));
        }

        void IConversationDetailsPanelOperations.AddComment(
            string text, IProgressControls progressControls, System.Action afterAction)
        {
            RunAndReload(progressControls, () => StandInServer.Reviews.AddComment(
                mRepSpec, mReviewInfo.Id, GetCurrentUser(), text, 0), afterAction);
        }

        void IConversationDetailsPanelOperations.AddReplyComment(
            string text, CodeReviewCommentInfo parent, IProgressControls progressControls, System.Action afterAction)
        {
            RunAndReload(progressControls, () => StandInServer.Reviews.AddComment(
                mRepSpec, mReviewInfo.Id, GetCurrentUser(), text, parent.Id), afterAction);
        }

        void IConversationDetailsPanelOperations.Edit(
            CodeReviewCommentInfo comment, IProgressControls progressControls)
        {
            RunAndReload(progressControls, () => StandInServer.Reviews.EditComment(
                mRepSpec, comment.Id, GetCurrentUser(), comment.Comment), null);
        }

        void IConversationDetailsPanelOperations.Delete(CodeReviewCommentInfo comment)
        {
            RunAndReload(() => StandInServer.Reviews.DeleteComment(
                mRepSpec, comment.Id, GetCurrentUser()));
        }

        void IConversationDetailsPanelOperations.CloseMergeRequest(
            string text, IProgressControls progressControls, System.Action afterAction)
        {
            ChangeStatus(MergeRequestStatus.Closed, text, progressControls, afterAction);
        }

        void IConversationDetailsPanelOperations.ReopenMergeRequest(
            string text, IProgressControls progressControls, System.Action afterAction)
        {
            ChangeStatus(MergeRequestStatus.Open, text, progressControls, afterAction);
        }

        void IConversationDetailsPanelOperations.ConvertToDraft(
            string text, IProgressControls progressControls, System.Action afterAction)
        {
            ChangeStatus(MergeRequestStatus.Draft, text, progressControls, afterAction);
        }

        void IConversationDetailsPanelOperations.MarkAsOpen(
            string text, IProgressControls progressControls, System.Action afterAction)
        {
            ChangeStatus(MergeRequestStatus.Open, text, progressControls, afterAction);
        }

        // The text, when there is one, goes to the conversation with the status change.
        void ChangeStatus(
            MergeRequestStatus status, string text, IProgressControls progressControls, System.Action afterAction)
        {
            RunAndReload(progressControls, () =>
            {
                if (!string.IsNullOrWhiteSpace(text))
                    StandInServer.Reviews.AddComment(mRepSpec, mReviewInfo.Id, GetCurrentUser(), text, 0);

                StandInServer.Reviews.EditMergeRequestStatus(mRepSpec, mReviewInfo.Id, status);
            }, afterAction);
        }

        string GetCurrentUser()
        {
            return CmConnection.Get().GetRemoteSEIDForServer(mRepSpec.Server).Data;
        }

        void RunAndReload(
            IProgressControls progressControls, System.Action serverOperation, System.Action afterAction)
        {
            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(() => serverOperation(), () =>
            {
                progressControls.HideProgress();

                if (waiter.Exception != null)
                {
                    progressControls.ShowError(waiter.Exception.Message);
                    return;
                }

                if (afterAction != null)
                    afterAction();

                if (mCodeReviewsViewRefresher != null)
                    mCodeReviewsViewRefresher.Refresh();

                LoadReview();
            });
        }

        // A reviewer's vote is kept as approved, rejected or pending; the status popup speaks
        // of reviewed, rework required and under review.
        static CodeReviewStatus ToOwnStatus(CodeReviewStatus vote)
        {
            switch (vote)
            {
                case CodeReviewStatus.Approved:
                case CodeReviewStatus.Reviewed:
                    return CodeReviewStatus.Reviewed;
                case CodeReviewStatus.Rejected:
                case CodeReviewStatus.ReworkRequired:
                    return CodeReviewStatus.ReworkRequired;
                default:
                    return CodeReviewStatus.UnderReview;
            }
        }

        static CodeReviewStatus FromOwnStatus(CodeReviewStatus status)
        {
            switch (status)
            {
                case CodeReviewStatus.Reviewed:
                    return CodeReviewStatus.Approved;
                case CodeReviewStatus.ReworkRequired:
                    return CodeReviewStatus.Rejected;
                default:
                    return CodeReviewStatus.Pending;
            }
        }

        void RunAndReload(System.Action serverOperation)
        {
            RunOnServer(serverOperation, () =>
            {
                if (mCodeReviewsViewRefresher != null)
                    mCodeReviewsViewRefresher.Refresh();

                LoadReview();
            });
        }

        void RunOnServer(System.Action serverOperation, System.Action afterOperation)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(() => serverOperation(), () =>
            {
                if (waiter.Exception != null)
                {
                    mProgressControls.ShowError(waiter.Exception.Message);
                    return;
                }

                afterOperation();
            });
        }

        RepositorySpec mRepSpec;
        RepObjectInfo mRepObjectInfo;
        ReviewInfo mReviewInfo;
        IRefreshableView mCodeReviewsViewRefresher;

        readonly GuiHelpEvents mGuiHelpEvents;
        readonly IMergeRequestWindow mWindow;
        readonly IProgressControls mProgressControls;
        readonly GuiMessage.IGuiMessage mGuiMessage;
    }
}
