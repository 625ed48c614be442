/*
 * Defines the two-column comment summary table (comment text and owner) as static factories for a
 * PlasticTable. Columns are keyed by their localized header text. Rendering, searching and
 * filtering all read values through GetColumnText. BuildColumns stores the header names in
 * mColumnNames, which BuildFilterFunction passes to TableFilter, so the columns must be built
 * before the filter.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Summary;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Summary
{
    internal class CommentListTableDefinition
    {
        internal const string NAME = "CommentList";

        internal static PlasticTableColumn[] BuildColumns()
        {
            List<PlasticTableColumn> columns = new List<PlasticTableColumn>();

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentLabel),
                COMMENT_COLUMN_WIDTH,
                PlasticTableColumn.Render.Text));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.OwnerLabel),
                OWNER_COLUMN_WIDTH,
                PlasticTableColumn.Render.Tooltip));

            // Each call replaces the shared list that the filter function reads.
            PlasticTableColumn[] resultingColumns = columns.ToArray();
            mColumnNames = PlasticTableColumn.GetColumnNames(resultingColumns);

            return resultingColumns;
        }

        internal static Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Comment>>
            BuildColumnComparers()
        {
            // Each comparer receives the header it serves, so the table can pick one by the sorted
            // column's name.
            return new Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Comment>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentLabel),
                    new SummaryCommentComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentLabel))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.OwnerLabel),
                    new SummaryCommentComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.OwnerLabel))
                }
            };
        }

        internal static Func<string, CommentSummaryData.Comment, PlasticTableCell>
            BuildCellRenderFunction()
        {
            // The comment column's cell also carries the owner name. The owner column gets a plain
            // text cell.
            return (tableColumn, comment) =>
            {
                string text = GetColumnText(comment, tableColumn);

                if (tableColumn ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentLabel))
                {
                    return new PlasticTableCell(text, comment.Owner.Name);
                }

                return new PlasticTableCell(text);
            };
        }

        /// <summary>
        /// Search matches only the comment text. Owner names are matched only through the filter,
        /// which covers all columns.
        /// </summary>
        internal static Func<CommentSummaryData.Comment, string> BuildSearchValueFunction()
        {
            return (comment) =>
            {
                return GetColumnText(
                    comment,
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentLabel));
            };
        }

        internal static Func<string, System.Collections.Generic.IList<CommentSummaryData.Comment>,
            System.Collections.Generic.IList<CommentSummaryData.Comment>> BuildFilterFunction()
        {
            // Uses the column names from the latest BuildColumns call, or null if that has not
            // run.
            return new TableFilter<CommentSummaryData.Comment>(
                mColumnNames, GetColumnTextFunction()).Filter;
        }

        static Func<string, CommentSummaryData.Comment, string> GetColumnTextFunction()
        {
            return (columnName, comment) =>
            {
                return GetColumnText(comment, columnName);
            };
        }

        /// <summary>
        /// Any header other than the comment column returns the owner name, so an unrecognized
        /// header maps to the owner.
        /// </summary>
        static string GetColumnText(CommentSummaryData.Comment comment, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.CommentLabel))
                return comment.CommentText;

            return comment.Owner.Name;
        }

        static List<string> mColumnNames;
        const int COMMENT_COLUMN_WIDTH = 500;
        const int OWNER_COLUMN_WIDTH = 200;
    }
}
