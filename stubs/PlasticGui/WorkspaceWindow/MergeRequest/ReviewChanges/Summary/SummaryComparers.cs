// Stand-in for the GUI library's sort order of the review summary's comments and questions, by column header.
using System;
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary
{
    public class SummaryCommentComparer : IComparer<CommentSummaryData.Comment>
    {
        public SummaryCommentComparer(string columnName)
        {
            mColumnName = columnName;
        }

        public int Compare(CommentSummaryData.Comment x, CommentSummaryData.Comment y)
        {
            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn))
                return x.ModifiedDate.CompareTo(y.ModifiedDate);

            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedByColumn))
                return string.Compare(x.Owner.Name, y.Owner.Name, StringComparison.CurrentCultureIgnoreCase);

            return string.Compare(x.CommentText, y.CommentText, StringComparison.CurrentCultureIgnoreCase);
        }

        readonly string mColumnName;
    }

    public class SummaryQuestionComparer : IComparer<CommentSummaryData.Question>
    {
        public SummaryQuestionComparer(string columnName)
        {
            mColumnName = columnName;
        }

        public int Compare(CommentSummaryData.Question x, CommentSummaryData.Question y)
        {
            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.EditedColumn))
                return x.ModifiedDate.CompareTo(y.ModifiedDate);

            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.Owner))
                return string.Compare(x.Owner.Name, y.Owner.Name, StringComparison.CurrentCultureIgnoreCase);

            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.Answer))
                return string.Compare(x.AnswerText, y.AnswerText, StringComparison.CurrentCultureIgnoreCase);

            return string.Compare(x.QuestionText, y.QuestionText, StringComparison.CurrentCultureIgnoreCase);
        }

        readonly string mColumnName;
    }

    public class SummaryChangeComparer : IComparer<CommentSummaryData.Change>
    {
        public SummaryChangeComparer(string columnName)
        {
            mColumnName = columnName;
        }

        public int Compare(CommentSummaryData.Change x, CommentSummaryData.Change y)
        {
            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn))
                return x.ModifiedDate.CompareTo(y.ModifiedDate);

            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedByColumn))
                return string.Compare(x.Owner.Name, y.Owner.Name, StringComparison.CurrentCultureIgnoreCase);

            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.Status))
                return x.ChangeStatus.CompareTo(y.ChangeStatus);

            return string.Compare(x.ChangeText, y.ChangeText, StringComparison.CurrentCultureIgnoreCase);
        }

        readonly string mColumnName;
    }
}
