// Stand-in for the GUI library's entry of a review's conversation: a comment with its kind,
// author and text. The merge request's description is one of them.
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common;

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
        public ResolvedUser Owner { get; private set; }
        public CodeReviewCommentInfo Info { get; private set; }

        public ConversationComment(Type commentType, ResolvedUser owner, CodeReviewCommentInfo info)
        {
            CommentType = commentType;
            Owner = owner;
            Info = info;
        }

        public string GetText()
        {
            return Info.Comment;
        }

        // The description of a review, written by its owner; none when it is empty.
        public static ConversationComment FromReviewDescription(ReviewInfo review)
        {
            if (string.IsNullOrEmpty(review.Comment))
                return null;

            return new ConversationComment(
                Type.MergeRequestDescription,
                new ResolvedUser(review.Owner, review.Owner.Data),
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
    }
}
