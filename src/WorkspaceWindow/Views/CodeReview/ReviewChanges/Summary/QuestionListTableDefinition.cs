/*
 * Defines the question summary table: its three columns, per-column sorting, cell rendering,
 * search text and filtering, each handed to a PlasticTable as a separate function. Every piece is
 * keyed on the localized column title, and GetColumnText maps a title to the question text, the
 * answer text or the owner name. BuildColumns also stores the column names in a static field that
 * BuildFilterFunction reads, so BuildColumns must run first. QuestionListView passes them as
 * constructor arguments in that order.
 */
using System;
using System.Collections.Generic;

using Avalonia.Input;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Summary;

using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Summary
{
    internal class QuestionListTableDefinition
    {
        /// <summary>
        /// The question column is 450 wide and renders text; the answer (250) and owner (200)
        /// columns use image rendering.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            List<PlasticTableColumn> columns = new List<PlasticTableColumn>();

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.QuestionColumn),
                QUESTION_COLUMN_WIDTH,
                PlasticTableColumn.Render.Text));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.AnswerColumn),
                ANSWER_COLUMN_WIDTH,
                PlasticTableColumn.Render.Image));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn),
                OWNER_COLUMN_WIDTH,
                PlasticTableColumn.Render.Image));

            PlasticTableColumn[] result = columns.ToArray();

            // Overwrites the shared static list. Until the first BuildColumns call, mColumnNames
            // is null.
            mColumnNames = PlasticTableColumn.GetColumnNames(result);
            return result;
        }

        /// <summary>
        /// Keys must equal the column titles from BuildColumns, since both come from the same
        /// localized strings. Each comparer is told which column it sorts.
        /// </summary>
        internal static Dictionary<string, IComparer<CommentSummaryData.Question>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<CommentSummaryData.Question>> {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.QuestionColumn),
                    new SummaryQuestionComparer(PlasticLocalization.GetString(
                    PlasticLocalization.Name.QuestionColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.AnswerColumn),
                    new SummaryQuestionComparer(PlasticLocalization.GetString(
                    PlasticLocalization.Name.AnswerColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn),
                    new SummaryQuestionComparer(PlasticLocalization.GetString(
                    PlasticLocalization.Name.OwnerColumn))
                }
            };
        }

        internal static Func<string, CommentSummaryData.Question, PlasticTableCell> BuildCellRenderFunction()
        {
            return (tableColumn, question) =>
            {
                // An answer counts as pending only when its text equals the localized
                // pending-status string exactly; any other text is treated as answered.
                bool IsChangeStatusPending = question.AnswerText.Equals(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ChangeStatusPending));

                string text = GetColumnText(question, tableColumn);

                // The question cell is built with the owner's name as its second argument and
                // never gets a custom style or color.
                if (tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.QuestionColumn))
                    return new PlasticTableCell(text, question.Owner.Name);

                // Example: for a pending question the answer cell gets the default style and the
                // Pending color; for an answered one it gets Italic and the default color. The
                // owner cell always gets the default style and color.
                return new PlasticTableCell(text,
                    GetStyle(tableColumn, IsChangeStatusPending),
                    GetColor(tableColumn, IsChangeStatusPending));
            };
        }

        /// <summary>
        /// Search matches only the question text, not the answer or the owner.
        /// </summary>
        internal static Func<CommentSummaryData.Question, string> BuildSearchValueFunction()
        {
            return (question) => GetColumnText(question,
                PlasticLocalization.GetString(PlasticLocalization.Name.QuestionColumn));
        }

        /// <summary>
        /// The Pending color applies only to the answer column, and only when the answer is
        /// pending.
        /// </summary>
        static PlasticTableCell.ColorType GetColor(string tableColumn, bool isChangeStatusPending)
        {
            if (isChangeStatusPending &&
                tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.AnswerColumn))
                return PlasticTableCell.ColorType.Pending;

            return PlasticTableCell.ColorType.Default;
        }

        /// <summary>
        /// Italic is the mirror case of GetColor: the answer column when the answer is not pending.
        /// </summary>
        static PlasticTableCell.StyleType GetStyle(string tableColumn, bool isChangeStatusPending)
        {
            if (!isChangeStatusPending &&
                tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.AnswerColumn))
                return PlasticTableCell.StyleType.Italic;

            return PlasticTableCell.StyleType.Default;
        }

        /// <summary>
        /// The filter captures the column-name list as it is at this moment. A later BuildColumns
        /// call assigns a new list to the field, but not to the reference this filter already
        /// holds.
        /// </summary>
        internal static Func<string, IList<CommentSummaryData.Question>, IList<CommentSummaryData.Question>> BuildFilterFunction()
        {
            return new TableFilter<CommentSummaryData.Question>(mColumnNames, GetColumnTextFunction()).Filter;
        }

        static Func<string, CommentSummaryData.Question, string> GetColumnTextFunction()
        {
            return (columnName, question) => GetColumnText(question, columnName);
        }

        /// <summary>
        /// Any title other than question or answer falls through to the owner name, so an unknown
        /// column name yields the owner rather than an error.
        /// </summary>
        static string GetColumnText(CommentSummaryData.Question question, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.QuestionColumn))
                return question.QuestionText;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.AnswerColumn))
                return question.AnswerText;

            return question.Owner.Name;
        }

        /// <summary>
        /// QuestionListView passes this as the table's name argument.
        /// </summary>
        internal const string NAME = "QuestionList";

        /// <summary>
        /// Written by BuildColumns and read by BuildFilterFunction. Because it is static, every
        /// table built from this definition shares it.
        /// </summary>
        static List<string> mColumnNames;

        const int QUESTION_COLUMN_WIDTH = 450;
        const int ANSWER_COLUMN_WIDTH = 250;
        const int OWNER_COLUMN_WIDTH = 200;
    }
}
