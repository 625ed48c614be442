// Stand-in for the GUI library's summary of a review's comments: its plain comments and its questions with their answers.
using System;

using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary
{
    public class CommentSummaryData
    {
        public class Comment
        {
            public string CommentText { get; set; }
            public DateTime ModifiedDate { get; set; }
            public ResolvedUser Owner { get; set; }
        }

        public class Question
        {
            public string QuestionText { get; set; }
            public string AnswerText { get; set; }
            public DateTime ModifiedDate { get; set; }
            public ResolvedUser Owner { get; set; }
        }
    }
}
