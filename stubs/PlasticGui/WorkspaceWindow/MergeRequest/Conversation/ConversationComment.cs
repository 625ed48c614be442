// Stand-in for the GUI library's entry of a review's conversation: a comment with its kind,
// author, text and replies. The merge request's description is one of them.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.Conversation
{
    public class ConversationComment
    {
        public enum Type
        {
            MergeRequestDescription,
            ConversationCreated,
            ReplyCreated
        }

        public Type CommentType { get; private set; }
        public SecurityMember Owner { get; private set; }
        public CodeReviewCommentInfo Info { get; private set; }
        public List<ConversationComment> Replies { get; private set; }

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

        // A comment someone has replied to stays, so the replies keep their context.
        public bool CanBeDeleted()
        {
            return Replies.Count == 0;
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
            IEnumerable<StandInServer.ReviewCommentData> comments, long repId)
        {
            List<StandInServer.ReviewCommentData> all = comments.OrderBy(c => c.Date).ToList();

            return all.Where(c => c.ParentId == 0)
                .Select(c => Build(c, all, repId, Type.ConversationCreated)).ToList();
        }

        static ConversationComment Build(
            StandInServer.ReviewCommentData data,
            List<StandInServer.ReviewCommentData> all,
            long repId,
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
                    UtcTimeStamp = data.Date
                });

            result.Replies.AddRange(all.Where(c => c.ParentId == data.Id)
                .Select(c => Build(c, all, repId, Type.ReplyCreated)));

            return result;
        }
    }
}
