// Stand-in for the GUI library's entry of a review's conversation: a comment with its kind,
// author, text and replies. The merge request's description is one of them.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.Conversation
{
    public class ConversationComment
    {
        // The entries a conversation can show: comments, comments on a file's lines, the review
        // statuses given, and the events of the review's timeline.
        public enum Type
        {
            MergeRequestDescription,
            ConversationCreated,
            ReplyCreated,
            ReportedBy,
            FileChangeAdded,
            FileChangeChanged,
            FileChangeDeleted,
            CodeReviewApproved,
            CodeReviewRejected,
            CodeReviewStatusRejected,
            CodeReviewNeedsUpdateSourceChangeset,
            ReviewAccepted,
            ReviewRejected,
            ReviewPending,
            RenamedTitle,
            RequestedChangeFromYourself,
            RequestedChangeFromOthers,
            RequestedReviewFromOthers,
            Ready,
            NotReady,
            Open,
            Blocked,
            Closed,
            Reopened,
            Merged,
            ShowBranch,
            HideBranch,
            ChangedDestination,
            TimelineCreated,
            TimelineChangeStatus,
            TimelineClosed,
            TimelineReopened,
            TimelineMerged,
            TimelineAutomaticMerge,
            TimelineValidate,
            TimelineAddedSelector,
            TimelineChangedSelector,
            TimelineCheckinInTask,
            TimelineCheckoutTask,
            TimelineAddedLabel,
            TimelineRemovedLabel,
            TimelineRenamedBranch,
            TimelineRemovedBranch,
            TimelineHideSourceBranch
        }

        public Type CommentType { get; private set; }
        public SecurityMember Owner { get; private set; }
        public CodeReviewCommentInfo Info { get; private set; }
        public List<ConversationComment> Replies { get; private set; }

        // The file a comment on a file's lines is on.
        public string ItemPath { get; set; }
        // Whom a review or a change was requested from.
        public List<SecurityMember> RequestedFrom { get; set; } = new List<SecurityMember>();
        // The merge destinations before and after a change of destination.
        public string PreviousDestinationBranchName { get; set; }
        public string DestinationBranchName { get; set; }
        // The changeset a merge made; -1 for none.
        public long MergeChangesetId { get; set; } = -1;
        // The titles before and after a rename; null for none.
        public string PreviousTitle { get; set; }
        public string NewTitle { get; set; }

        public ConversationComment(Type commentType, SecurityMember owner, CodeReviewCommentInfo info)
        {
            CommentType = commentType;
            Owner = owner;
            Info = info;
            Replies = new List<ConversationComment>();
        }

        public string GetText()
        {
            return Info.Comment;
        }

        public void SetText(string text)
        {
            Info.Comment = text;
        }

        public bool TryGetMergeChangesetId(ref long mergeChangesetId)
        {
            if (MergeChangesetId < 0)
                return false;

            mergeChangesetId = MergeChangesetId;
            return true;
        }

        public bool TryGetRenamedTitleData(out string previousTitle, out string newTitle)
        {
            previousTitle = PreviousTitle;
            newTitle = NewTitle;
            return previousTitle != null && newTitle != null;
        }

        // What people write can be edited; the events of the review can't.
        public bool CanBeEdited()
        {
            return CommentType == Type.MergeRequestDescription ||
                CommentType == Type.ConversationCreated ||
                CommentType == Type.ReplyCreated;
        }

        // A comment someone has replied to stays, so the replies keep their context; the events
        // of the review stay too.
        public bool CanBeDeleted()
        {
            return CanBeEdited() && Replies.Count == 0;
        }

        // The description of a review, written by its owner; none when it is empty.
        public static ConversationComment FromReviewDescription(ReviewInfo review)
        {
            if (string.IsNullOrEmpty(review.Comment))
                return null;

            return new ConversationComment(
                Type.MergeRequestDescription,
                new SecurityMember(review.Owner.Data, review.Owner.IsGroup),
                new CodeReviewCommentInfo
                {
                    Id = review.Id,
                    RepId = review.RepId,
                    ReviewId = review.Id,
                    Owner = review.Owner,
                    Comment = review.Comment,
                    UtcTimeStamp = review.UtcModifiedTimeStamp
                });
        }

        // The review's comments as conversations, oldest first, each with its replies.
        public static List<ConversationComment> FromReviewComments(
            IEnumerable<StandInServer.ReviewCommentData> comments, long repId,
            StandInServer.RepositoryData repository)
        {
            List<StandInServer.ReviewCommentData> all = comments.OrderBy(c => c.Date).ToList();

            // A comment on a file's lines shows where it was written.
            return all.Where(c => c.ParentId == 0)
                .Select(c => Build(c, all, repId, repository,
                    c.Location == null ? Type.ConversationCreated : Type.FileChangeChanged)).ToList();
        }

        // The events of the review's timeline: its status changes, reviewers asked, reviews given,
        // renames, destination changes, merges and the branch hidden or shown.
        public static List<ConversationComment> FromReviewEvents(
            IEnumerable<StandInServer.ReviewEventData> events, long repId)
        {
            return events.Select(e => new ConversationComment(
                (Type)System.Enum.Parse(typeof(Type), e.Kind),
                new SecurityMember(e.Owner, false),
                new CodeReviewCommentInfo
                {
                    Id = e.Id,
                    RepId = repId,
                    ReviewId = e.ReviewId,
                    Owner = new SEID(e.Owner),
                    Comment = string.Empty,
                    UtcTimeStamp = e.Date
                })
            {
                RequestedFrom = e.Users.Select(u => new SecurityMember(u, false)).ToList(),
                PreviousTitle = e.Kind == "RenamedTitle" ? e.From : null,
                NewTitle = e.Kind == "RenamedTitle" ? e.To : null,
                PreviousDestinationBranchName = e.From,
                DestinationBranchName = e.To,
                MergeChangesetId = e.ChangesetId
            }).ToList();
        }

        static ConversationComment Build(
            StandInServer.ReviewCommentData data,
            List<StandInServer.ReviewCommentData> all,
            long repId,
            StandInServer.RepositoryData repository,
            Type type)
        {
            SEID owner = new SEID(data.Owner);

            ConversationComment result = new ConversationComment(
                type,
                new SecurityMember(data.Owner, false),
                new CodeReviewCommentInfo
                {
                    Id = data.Id,
                    RepId = repId,
                    ReviewId = data.ReviewId,
                    Owner = owner,
                    Comment = data.Text,
                    UtcTimeStamp = data.Date,
                    RevisionId = data.RevisionId,
                    ChangesetId = data.ChangesetId,
                    LocationSpec = data.Location,
                    Type = data.Type,
                    AppliedInChangesetId = data.AppliedInChangesetId,
                    IsDiscarded = data.IsDiscarded
                })
            {
                // the file of the commented revision; null for a comment on no line
                ItemPath = StandInServer.Revisions.GetPath(repository, data.RevisionId)
            };

            result.Replies.AddRange(all.Where(c => c.ParentId == data.Id)
                .Select(c => Build(c, all, repId, repository, Type.ReplyCreated)));

            return result;
        }
    }
}
