/*
 * Builds the pieces a generic table needs to show code review questions: four columns, per-column
 * comparers, a cell renderer, a search value, and a filter. Each column is identified by its
 * localized header string, and GetColumnText turns a question plus a header into display text,
 * falling back to the owner name for any unrecognized header. The renderer, search and filter all
 * go through GetColumnText. BuildColumns also stores the column names in shared static state that
 * BuildFilterFunction reads, so BuildColumns must run first.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.DataGrid.CellPanels;

using Codice.Client.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Summary
{
    internal class QuestionListTableDefinition
    {
        internal const string NAME = "QuestionListV2";

        /// <summary>
        /// Static, so it is shared by every table built from this definition. It stays null until
        /// BuildColumns runs, and the next BuildColumns call overwrites it.
        /// </summary>
        static List<string> mColumnNames;
        const int QUESTION_COLUMN_WIDTH = 450;
        const int ANSWER_COLUMN_WIDTH = 250;
        const int DATE_MODIFIED_COLUMN_WIDTH = 110;
        const int OWNER_COLUMN_WIDTH = 200;

        /// <summary>
        /// Returns the columns in display order: Question, Answer, Edited, Owner. Only the Question
        /// column renders multiline text. The column names are recorded as a side effect for the
        /// filter.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            List<PlasticTableColumn> tmpColumns = new List<PlasticTableColumn>();

            tmpColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.Question),
                QUESTION_COLUMN_WIDTH,
                new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Multiline }));

            tmpColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.Answer),
                ANSWER_COLUMN_WIDTH,
                new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Text }));

            tmpColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.EditedColumn),
                DATE_MODIFIED_COLUMN_WIDTH,
                new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Text }));

            tmpColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.Owner),
                OWNER_COLUMN_WIDTH,
                new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Text }));

            PlasticTableColumn[] columns = tmpColumns.ToArray();

            mColumnNames = PlasticTableColumn.GetColumnNames(columns);
            return columns;
        }

        /// <summary>
        /// The keys must equal the localized headers produced by BuildColumns. Each
        /// SummaryQuestionComparer receives that same header, which is how it knows which field to
        /// compare.
        /// </summary>
        internal static Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Question>> BuildColumnComparers()
        {
            return new Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Question>>
            {
                {PlasticLocalization.GetString(PlasticLocalization.Name.Question), new SummaryQuestionComparer(PlasticLocalization.GetString(PlasticLocalization.Name.Question)) },
                {PlasticLocalization.GetString(PlasticLocalization.Name.Answer), new SummaryQuestionComparer(PlasticLocalization.GetString(PlasticLocalization.Name.Answer)) },
                {PlasticLocalization.GetString(PlasticLocalization.Name.Owner), new SummaryQuestionComparer(PlasticLocalization.GetString(PlasticLocalization.Name.Owner)) },
                {PlasticLocalization.GetString(PlasticLocalization.Name.EditedColumn), new SummaryQuestionComparer(PlasticLocalization.GetString(PlasticLocalization.Name.EditedColumn)) }
            };
        }

        /// <summary>
        /// Every cell's text comes from GetColumnText. Only the Answer column (and the shared
        /// fallback branch) gets a style and colour from GetStyle and GetColor.
        /// </summary>
        internal static Func<string, CommentSummaryData.Question, PlasticTableCell> BuildCellRenderFunction()
        {
            return (tableColumn, question) =>
            {
                // An answer counts as pending only when its text equals the localized
                // pending-status string exactly. That flag switches the Answer cell between
                // disabled colour and monospaced font.
                bool isChangeStatusPending = question.AnswerText.Equals(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetStatusPending));

                string text = GetColumnText(question, tableColumn);

                if (tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.Question))
                {
                    // The owner name is passed as the cell's second value, next to the question
                    // text.
                    return new PlasticTableCell(text, question.Owner.Name);
                }

                if (tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.Answer))
                {
                    return new PlasticTableCell(
                        text, text,
                        null, null,
                        PlasticTableCell.DEFAULT_SIZE, PlasticTableCell.DEFAULT_SIZE,
                        GetStyle(tableColumn, isChangeStatusPending),
                        GetColor(tableColumn, isChangeStatusPending));
                }

                // The text is a relative "time ago" string. The second value is built from the
                // same date using the output date format in the client configuration.
                if (tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.EditedColumn))
                {
                    return new PlasticTableCell(
                        text, Time.GetTimeAgoTooltip(
                            question.ModifiedDate,
                            ClientConfig.Get().GetClientConfigData().FindOutputDateFormat));
                }

                // The Owner column and any unrecognized header end up here. GetStyle and GetColor
                // only return non-default values for Answer, so these cells always get default
                // style and colour.
                return new PlasticTableCell(
                    text,
                    GetStyle(tableColumn, isChangeStatusPending),
                    GetColor(tableColumn, isChangeStatusPending));
            };
        }

        /// <summary>
        /// Search matches only the question text, so typing an owner's name or part of an answer
        /// finds nothing.
        /// </summary>
        internal static Func<CommentSummaryData.Question, string> BuildSearchValueFunction()
        {
            return (question) => GetColumnText(question,
                PlasticLocalization.GetString(PlasticLocalization.Name.Question));
        }

        /// <summary>
        /// Colour changes only for a pending answer in the Answer column, which becomes Disabled.
        /// Every other combination stays Default.
        /// </summary>
        static PlasticTableCell.ColorType GetColor(
            string tableColumn, bool isChangeStatusPending)
        {
            if (isChangeStatusPending &&
            tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.Answer))
                return PlasticTableCell.ColorType.Disabled;

            return PlasticTableCell.ColorType.Default;
        }

        /// <summary>
        /// The reverse condition of GetColor: a non-pending answer is shown in a monospaced font,
        /// while a pending one keeps the default style so its disabled colour stands out.
        /// </summary>
        static PlasticTableCell.StyleType GetStyle(
            string tableColumn, bool isChangeStatusPending)
        {
            if (!isChangeStatusPending &&
                tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.Answer))
                return PlasticTableCell.StyleType.MonospacedFont;

            return PlasticTableCell.StyleType.Default;
        }

        /// <summary>
        /// The filter uses the names captured by BuildColumns, so that call must happen before this
        /// one. Each question is matched through the same GetColumnText used for display.
        /// </summary>
        internal static Func<string,
            IList<CommentSummaryData.Question>,
            IList<CommentSummaryData.Question>>
                BuildFilterFunction()
        {
            return new TableFilter<CommentSummaryData.Question>(
                mColumnNames, GetColumnTextFunction()).Filter;
        }

        static Func<string, CommentSummaryData.Question, string>
            GetColumnTextFunction()
        {
            return (columnName, question) =>
            {
                return GetColumnText(question, columnName);
            };
        }

        /// <summary>
        /// Comparison is by localized header text, so callers must pass headers exactly as
        /// PlasticLocalization returns them.
        /// </summary>
        static string GetColumnText(CommentSummaryData.Question question, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.Question))
            {
                return question.QuestionText;
            }

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.Answer))
            {
                return question.AnswerText;
            }

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.EditedColumn))
            {
                // Edited text is relative to the current time, so the same question can filter or
                // display differently later.
                return Time.GetTimeAgoString(question.ModifiedDate);
            }

            // Owner and any other column name fall through to the owner's name.
            return question.Owner.Name;
        }
    }
}
