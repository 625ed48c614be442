// Stand-in for the GUI library's review controller as the review window uses it: the line comment
// and summary callbacks of the window, its header link and help, the merge destination subtitle,
// the current user's e-mail subscription, the summary of the line comments and the user's own
// change requests and questions still open.
using System.Collections.Generic;
using System.Linq;

using AppUiFramework.Help;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Common;
using PlasticGui.Diff;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    // A window without the changes tab or the subscription card leaves these callbacks out.
    public partial interface IMergeRequestWindow
    {
        void ShowNoComments() { }
        void ShowNoCommentsForFile() { }
        void ShowNoCommentsToShow() { }
        void ShowNoCommentsSupported(string reason) { }
        void ShowLineComments(
            int line, long commentId, List<CodeReviewCommentIndented> comments, SEID currentSEID) { }
        void UpdateCurrentLineComments(List<CodeReviewCommentIndented> comments) { }
        void ShowIcons(LineIndexedCodeReviewIcons icons) { }
        void SetIconAsSelected(int line) { }
        void SelectComment(int line, long commentId) { }
        void CleanIcons() { }
        void ShowCommentSummary(CommentSummaryData data) { }
        void SetPendingComments(int numOfOwnPendingChanges, int numOfOwnPendingQuestions) { }
        void HandleUnsavedComment(out bool cancel) { cancel = false; }
        void ShowIconsBar() { }
        void HideIconsBar() { }
        void SelectCommentOnTextBoxAtLine(DiffViewEntry entry, int line, long commentId) { }
        void EnableSubscriptionButton() { }
        void DisableSubscriptionButton() { }
        void SetEmailSubscriptionStatusPanelVisibility(bool isVisible) { }
        void SetSubscriptionStatus(SubscriptionStatus status) { }
        void SetSubtitle(
            string leadingText,
            long sourceBranchId,
            List<BranchInfo> destinationBranches,
            long selectedDestinationBranchId,
            bool isDestinationEditable) { }
        void RedrawConversationCommentItemPaths() { }
    }

    public partial interface IConversationDetailsPanelOperations
    {
        void UnhideBranch();
    }

    public partial interface IHeaderPanelOperations
    {
        string GetCodeReviewLink();
        void ShowHelpForCodeReview(bool showAlways);
    }

    public partial class CodeReviewOperations
    {
        // The previews, differences, overlay progress, state and workspace window are the changes
        // tab's own; the controller works over the server alone.
        public CodeReviewOperations(
            GuiHelpEvents guiHelpEvents,
            IMergeRequestWindow window,
            object previewGeneratorFactory,
            IGetDifferences getDifferences,
            IProgressControls progressControls,
            IProgressControls progressControlsWithOverlay,
            GuiMessage.IGuiMessage guiMessage)
            : this(guiHelpEvents, window, progressControls, guiMessage)
        {
        }

        public void Initialize(
            RepositorySpec repSpec,
            RepObjectInfo repObjectInfo,
            ReviewInfo reviewInfo,
            BranchResolver brResolver,
            HelpPanel helpPanel,
            CodeReviewState state,
            IRefreshableCodeReviewWindow reviewWindow,
            IRefreshableView codeReviewsViewRefresher,
            IWorkspaceWindow workspaceWindow)
        {
            Initialize(repSpec, repObjectInfo, reviewInfo, codeReviewsViewRefresher);
            mHelpPanel = helpPanel;
            mReviewWindow = reviewWindow;
        }

        string IHeaderPanelOperations.GetCodeReviewLink()
        {
            return GetCodeReviewPlasticLink.From(
                mRepSpec, mReviewInfo.Id, false, mReviewInfo.IsMergeRequest);
        }

        void IHeaderPanelOperations.ShowHelpForCodeReview(bool showAlways)
        {
            if (mHelpPanel == null)
                return;

            if (!showAlways)
            {
                mHelpPanel.Hide();
                return;
            }

            mHelpPanel.Show(
                ViewType.MergeRequestWindow,
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewHelp),
                new List<KeyValuePair<string, PlasticGui.Help.Actions.HelpAction>>());
        }

        void IConversationDetailsPanelOperations.UnhideBranch()
        {
            if (mReviewInfo.TargetType != ObjectType.Branch)
                return;

            RunAndReload(() => StandInServer.Reviews.HideBranch(
                mRepSpec, mReviewInfo.TargetId, false));
        }

        void IEmailSubscriptionStatusOperations.SubscribeCurrentUser()
        {
            ChangeSubscription(() => StandInServer.Reviews.Subscribe(
                mRepSpec, mReviewInfo.Id, GetCurrentUser()));
        }

        void IEmailSubscriptionStatusOperations.UnsubscribeCurrentUser()
        {
            ChangeSubscription(() => StandInServer.Reviews.Unsubscribe(
                mRepSpec, mReviewInfo.Id, GetCurrentUser()));
        }

        void ChangeSubscription(System.Action serverOperation)
        {
            mWindow.DisableSubscriptionButton();

            RunOnServer(serverOperation, LoadReviewDetails);
        }

        // The subtitle tells which branch a merge request merges into; the destination can change
        // while it is not merged or closed.
        void LoadReviewDetails()
        {
            ReviewInfo review = null;
            StandInServer.ReviewSubscriptionData subscription = null;
            List<BranchInfo> branches = null;
            List<StandInServer.ReviewCommentData> lineComments = null;
            Dictionary<long, long> itemIds = null;
            string currentUser = null;

            RunOnServer(() =>
            {
                StandInServer.RepositoryData data = StandInServer.Store.Load(mRepSpec);
                review = StandInServer.Reviews.Get(data, mReviewInfo.Id);
                currentUser = GetCurrentUser();
                lineComments = data.ReviewComments.Where(
                    c => c.ReviewId == review.Id && c.Location != null).OrderBy(c => c.Date).ToList();
                itemIds = lineComments.Select(c => c.RevisionId).Distinct().ToDictionary(
                    r => r, r => StandInServer.Revisions.Find(data, r)?.ItemId ?? -1);
                subscription = StandInServer.Reviews.GetSubscription(
                    mRepSpec, review.Id, GetCurrentUser());
                branches = data.Branches.Where(b => !b.IsHidden || b.Id == review.MergeDestinationBranchId)
                    .OrderBy(b => b.Name, System.StringComparer.Ordinal).ToList();
            },
            () =>
            {
                mWindow.SetEmailSubscriptionStatusPanelVisibility(true);
                mWindow.SetSubscriptionStatus(new SubscriptionStatus(
                    true, subscription != null, GetReason(subscription)));
                mWindow.EnableSubscriptionButton();

                ShowCommentsSummary(review, lineComments, itemIds, currentUser);

                BranchInfo source = review.TargetType == ObjectType.Branch ?
                    branches.FirstOrDefault(b => b.Id == review.TargetId) : null;

                if (!review.IsMergeRequest || source == null)
                {
                    mWindow.SetSubtitle(null, -1, new List<BranchInfo>(), -1, false);
                    return;
                }

                mWindow.SetSubtitle(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestSubtitle, source.Name),
                    source.Id,
                    branches.Where(b => b.Id != source.Id).ToList(),
                    review.MergeDestinationBranchId,
                    review.MergeRequestStatus != MergeRequestStatus.Merged &&
                    review.MergeRequestStatus != MergeRequestStatus.Closed);
            });
        }

        // A change request stays open until a changeset applies it or it is discarded; a question
        // until someone answers it.
        void ShowCommentsSummary(
            ReviewInfo review, List<StandInServer.ReviewCommentData> lineComments,
            Dictionary<long, long> itemIds, string currentUser)
        {
            List<CommentSummaryData.Change> changes = new List<CommentSummaryData.Change>();
            List<CommentSummaryData.Question> questions = new List<CommentSummaryData.Question>();
            List<CommentSummaryData.Comment> comments = new List<CommentSummaryData.Comment>();
            int ownPendingChanges = 0;
            int ownPendingQuestions = 0;

            foreach (StandInServer.ReviewCommentData comment in lineComments.Where(c => c.ParentId == 0))
            {
                List<StandInServer.ReviewCommentData> replies =
                    lineComments.Where(c => c.ParentId == comment.Id).ToList();
                ResolvedUser owner = new ResolvedUser(new SEID(comment.Owner), comment.Owner);
                bool bIsOwn = comment.Owner == currentUser;

                switch (comment.Type)
                {
                    case CodeReviewCommentType.ChangeRequest:
                        bool bIsApplied = comment.AppliedInChangesetId != -1;
                        if (bIsOwn && !bIsApplied && !comment.IsDiscarded)
                            ownPendingChanges++;
                        changes.Add(SetLocation(new CommentSummaryData.Change
                        {
                            ChangeText = comment.Text,
                            ModifiedDate = comment.Date.ToLocalTime(),
                            Owner = owner,
                            ChangeStatus = bIsApplied ?
                                CommentSummaryData.Change.Status.Applied :
                                CommentSummaryData.Change.Status.NotApplied,
                            AppliedInChangesetId = comment.AppliedInChangesetId
                        }, review, comment, itemIds));
                        break;
                    case CodeReviewCommentType.Question:
                        if (bIsOwn && replies.Count == 0 && !comment.IsDiscarded)
                            ownPendingQuestions++;
                        questions.Add(SetLocation(new CommentSummaryData.Question
                        {
                            QuestionText = comment.Text,
                            AnswerText = replies.Count == 0 ? string.Empty : replies[0].Text,
                            ModifiedDate = comment.Date.ToLocalTime(),
                            Owner = owner
                        }, review, comment, itemIds));
                        break;
                    default:
                        comments.Add(SetLocation(new CommentSummaryData.Comment
                        {
                            CommentText = comment.Text,
                            ModifiedDate = comment.Date.ToLocalTime(),
                            Owner = owner
                        }, review, comment, itemIds));
                        break;
                }
            }

            mWindow.SetPendingComments(ownPendingChanges, ownPendingQuestions);
            mWindow.ShowCommentSummary(new CommentSummaryData(
                changes, questions, comments, changes.Count, questions.Count, comments.Count));
        }

        static T SetLocation<T>(
            T entry, ReviewInfo review, StandInServer.ReviewCommentData comment, Dictionary<long, long> itemIds)
            where T : CommentSummaryData.Location
        {
            entry.RepId = review.RepId;
            entry.RevisionId = comment.RevisionId;
            entry.ItemId = itemIds[comment.RevisionId];
            entry.ChangesetId = comment.ChangesetId;
            entry.CommentId = comment.Id;
            int line;
            entry.Line = int.TryParse(comment.Location, out line) ? line : -1;
            return entry;
        }

        static ObjectSubscriptionReason GetReason(StandInServer.ReviewSubscriptionData subscription)
        {
            if (subscription == null)
                return ObjectSubscriptionReason.Unknown;

            switch (subscription.Reason)
            {
                case StandInServer.Reviews.CREATES:
                    return ObjectSubscriptionReason.ActorCreatesObject;
                case StandInServer.Reviews.PARTICIPATES:
                    return ObjectSubscriptionReason.ActorParticipates;
                case StandInServer.Reviews.WATCHER:
                    return ObjectSubscriptionReason.Watcher;
                default:
                    return ObjectSubscriptionReason.OldSubscriptionUnknownReason;
            }
        }

        HelpPanel mHelpPanel;
        IRefreshableCodeReviewWindow mReviewWindow;
    }
}
