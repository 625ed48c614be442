// Stand-in for the GUI library's summary of a review's line comments: its change requests with
// whether they were applied, its questions with their answers and its plain comments, each with
// the place it was written on, and how many of each the entire branch has.
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary
{
    public class CommentSummaryData
    {
        public class Location
        {
            public RepId RepId { get; set; }
            public long ItemId { get; set; }
            public long RevisionId { get; set; }
            public long ChangesetId { get; set; }
            public long CommentId { get; set; }
            public int Line { get; set; }
        }

        public class Comment : Location
        {
            public string CommentText { get; set; }
            public DateTime ModifiedDate { get; set; }
            public ResolvedUser Owner { get; set; }
        }

        public class Question : Location
        {
            public string QuestionText { get; set; }
            public string AnswerText { get; set; }
            public DateTime ModifiedDate { get; set; }
            public ResolvedUser Owner { get; set; }
        }

        public class Change : Location
        {
            public enum Status
            {
                NotApplied,
                Applied,
                ConflictWithOtherApplied
            }

            public string ChangeText { get; set; }
            public DateTime ModifiedDate { get; set; }
            public ResolvedUser Owner { get; set; }
            public Status ChangeStatus { get; set; }
            // -1 while no changeset applied it
            public long AppliedInChangesetId { get; set; } = -1;
        }

        public List<Change> Changes { get; private set; }
        public List<Question> Questions { get; private set; }
        public List<Comment> Comments { get; private set; }

        public CommentSummaryData(
            List<Change> changes,
            List<Question> questions,
            List<Comment> comments,
            int entireBranchChangesCount,
            int entireBranchQuestionsCount,
            int entireBranchCommentsCount)
        {
            Changes = changes;
            Questions = questions;
            Comments = comments;
            mEntireBranchChangesCount = entireBranchChangesCount;
            mEntireBranchQuestionsCount = entireBranchQuestionsCount;
            mEntireBranchCommentsCount = entireBranchCommentsCount;
        }

        public bool IsEmpty()
        {
            return Changes.Count == 0 && Questions.Count == 0 && Comments.Count == 0;
        }

        public int GetEntireBranchChangesCount()
        {
            return mEntireBranchChangesCount;
        }

        public int GetEntireBranchQuestionsCount()
        {
            return mEntireBranchQuestionsCount;
        }

        public int GetEntireBranchCommentsCount()
        {
            return mEntireBranchCommentsCount;
        }

        readonly int mEntireBranchChangesCount;
        readonly int mEntireBranchQuestionsCount;
        readonly int mEntireBranchCommentsCount;
    }

    public static class GetChangeStatusString
    {
        public static string Get(CommentSummaryData.Change.Status status, long appliedInChangesetId)
        {
            switch (status)
            {
                case CommentSummaryData.Change.Status.Applied:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.ChangeStatusApplied, appliedInChangesetId);
                case CommentSummaryData.Change.Status.ConflictWithOtherApplied:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.ChangeStatusConflictWithOtherApplied, appliedInChangesetId);
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ChangeStatusPending);
            }
        }
    }

    public static class BuildHeaderTitle
    {
        public static string For(CommentSummaryData data)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.CommentSummaryTitle,
                data.Changes.Count, data.Questions.Count, data.Comments.Count);
        }
    }
}
