/*
 * Builds the three-column table that lists review comments in the summary: Comment, Modified date
 * and Modified by. It follows the same pattern as the change list definition, minus the status
 * column and clickable cells. Each column is identified by its localized header string, and
 * GetColumnText feeds rendering, search and filtering. BuildColumns must run before
 * BuildFilterFunction, because the filter is built over the column names BuildColumns caches in a
 * static field.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;

using AppUiFramework.DataGrid.CellPanels;

using Time = Codice.Client.Common.Time;
using ClientConfig = Codice.Client.Common.ClientConfig;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Summary
{
    internal class CommentListTableDefinition
    {
        /// <summary>
        /// Identifier that CommentListView passes to its PlasticTable as the table's name.
        /// </summary>
        internal const string NAME = "CommentListV2";

        /// <summary>
        /// Static and shared by every table built from this definition. It is null until
        /// BuildColumns runs, and each call replaces it.
        /// </summary>
        static List<string> mColumnNames;

        const int COMMENT_COLUMN_WIDTH = 500;
        const int DATE_MODIFIED_COLUMN_WIDTH = 110;
        const int OWNER_COLUMN_WIDTH = 200;

        /// <summary>
        /// Adds Comment, Modified date and Modified by in that order, then caches the names for
        /// BuildFilterFunction.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            List<PlasticTableColumn> tableColumns = new List<PlasticTableColumn>();

            tableColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.Comment),
                COMMENT_COLUMN_WIDTH,
                PlasticTableColumn.Render.Tooltip));
            tableColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn),
                DATE_MODIFIED_COLUMN_WIDTH,
                PlasticTableColumn.Render.OnlyText));
            tableColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedByColumn),
                OWNER_COLUMN_WIDTH,
                PlasticTableColumn.Render.OnlyText));

            PlasticTableColumn[] columns = tableColumns.ToArray();

            mColumnNames = PlasticTableColumn.GetColumnNames(columns);

            return columns;
        }

        /// <summary>
        /// Keys must equal the column header strings; each SummaryCommentComparer is given the same
        /// name so it knows which field to sort by.
        /// </summary>
        internal static Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Comment>>
            BuildColumnComparers()
        {
            return new Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Comment>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.Comment),
                    new SummaryCommentComparer(PlasticLocalization.GetString(PlasticLocalization.Name.Comment)) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedByColumn),
                    new SummaryCommentComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedByColumn)) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn),
                    new SummaryCommentComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn)) },
            };
        }

        /// <summary>
        /// Comment cells carry the owner's name as a second string. Date cells add a time-ago
        /// tooltip in the configured date format. Modified by, and any other name, gets a cell with
        /// text only.
        /// </summary>
        internal static Func<string, CommentSummaryData.Comment, PlasticTableCell>
            BuildCellRenderFunction()
        {
            return (tableColumn, comment) =>
            {
                string text = GetColumnText(comment, tableColumn);

                if (tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.Comment))
                {
                    return new PlasticTableCell(text, comment.Owner.Name);
                }

                if (tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn))
                {
                    return new PlasticTableCell(text,
                        Time.GetTimeAgoTooltip(
                            comment.ModifiedDate,
                            ClientConfig.Get().GetClientConfigData().FindOutputDateFormat),
                        (Avalonia.Media.IImage)null,
                        PlasticTableCell.StyleType.Regular);
                }

                return new PlasticTableCell(text);
            };
        }

        /// <summary>
        /// Only the comment text feeds search; owner and date are not searched through this value.
        /// </summary>
        internal static Func<CommentSummaryData.Comment, string> BuildSearchValueFunction()
        {
            return (comment) =>
            {
                return GetColumnText(comment,
                    PlasticLocalization.GetString(PlasticLocalization.Name.Comment));
            };
        }

        /// <summary>
        /// Reads mColumnNames as it is at this call, so BuildColumns has to have run first.
        /// </summary>
        internal static Func<string, IList<CommentSummaryData.Comment>, IList<CommentSummaryData.Comment>>
            BuildFilterFunction()
        {
            return new TableFilter<CommentSummaryData.Comment>(mColumnNames, GetColumnTextFunction()).Filter;
        }

        /// <summary>
        /// Swaps the argument order to the (column, comment) order that TableFilter takes.
        /// </summary>
        static Func<string, CommentSummaryData.Comment, string> GetColumnTextFunction()
        {
            return (columnName, comment) => { return GetColumnText(comment, columnName); };
        }

        /// <summary>
        /// Comment returns CommentText and Modified date returns relative time. Modified by, and
        /// any name that matches neither, falls through to the owner's name.
        /// </summary>
        static string GetColumnText(
            CommentSummaryData.Comment comment,
            string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.Comment))
                return comment.CommentText;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn))
            {
                return Time.GetTimeAgoString(comment.ModifiedDate);
            }

            return comment.Owner.Name;
        }
    }
}
