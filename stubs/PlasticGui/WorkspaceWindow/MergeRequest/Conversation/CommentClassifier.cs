// Stand-in for the GUI library's grouping of a conversation by age: today, yesterday, the last
// week and older, each oldest first, and the latest time the branch was hidden.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlasticGui.WorkspaceWindow.MergeRequest.Conversation
{
    public static class CommentClassifier
    {
        public static IEnumerable<ConversationComment> GetTodayComments(IEnumerable<ConversationComment> comments)
        {
            return InDays(comments, 0, 1);
        }

        public static IEnumerable<ConversationComment> GetYesterdayComments(IEnumerable<ConversationComment> comments)
        {
            return InDays(comments, 1, 2);
        }

        public static IEnumerable<ConversationComment> GetLastWeekComments(IEnumerable<ConversationComment> comments)
        {
            return InDays(comments, 2, 7);
        }

        public static IEnumerable<ConversationComment> GetMoreThanAWeekAgoComments(
            IEnumerable<ConversationComment> comments)
        {
            return InDays(comments, 7, int.MaxValue);
        }

        // null when the branch was never hidden
        public static ConversationComment GetMostRecentHiddenBranchComment(IEnumerable<ConversationComment> comments)
        {
            return comments.Where(c => c.CommentType == ConversationComment.Type.HideBranch ||
                                       c.CommentType == ConversationComment.Type.TimelineHideSourceBranch)
                .OrderBy(c => c.Info.UtcTimeStamp).LastOrDefault();
        }

        // Written from fromDays days before today (0: today) up to toDays days before it.
        static IEnumerable<ConversationComment> InDays(
            IEnumerable<ConversationComment> comments, int fromDays, int toDays)
        {
            DateTime today = DateTime.Today;

            return comments.Where(c =>
            {
                int days = (int)(today - c.Info.LocalTimeStamp.Date).TotalDays;
                return days >= fromDays && days < toDays;
            }).OrderBy(c => c.Info.UtcTimeStamp);
        }
    }
}
