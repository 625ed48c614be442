/*
 * Builds the four-column table that lists review changes in the summary: its headers and widths, a
 * comparer per column for sorting, a factory that builds each cell, the text used for search, and
 * a row filter. Each column is identified by its localized header string, so every branch and
 * dictionary key here compares strings from PlasticLocalization.GetString. GetColumnText is the
 * single source of cell text, and rendering, search and filtering all go through it. BuildColumns
 * must run before BuildFilterFunction, because it stores the column names in a static field that
 * the filter reads when it is created.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;

using AppUiFramework.DataGrid.CellPanels;

using Time = Codice.Client.Common.Time;
using ClientConfig = Codice.Client.Common.ClientConfig;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Summary
{
    internal class ChangeListTableDefinition
    {
        /// <summary>
        /// Identifier that ChangeListView passes to its PlasticTable as the table's name.
        /// </summary>
        internal const string NAME = "ChangeListV2";

        /// <summary>
        /// Header names of the last column set built by BuildColumns, and null until BuildColumns
        /// first runs. The field is static, so every table built from this definition shares it,
        /// and each call to BuildColumns replaces it.
        /// </summary>
        static List<string> mColumnNames;

        /// <summary>
        /// Column widths passed straight to PlasticTableColumn; the Change text column gets the
        /// most room.
        /// </summary>
        const int CHANGE_COLUMN_WIDTH = 500;
        const int STATUS_COLUMN_WIDTH = 150;
        const int DATE_MODIFIED_COLUMN_WIDTH = 110;
        const int OWNER_COLUMN_WIDTH = 200;

        /// <summary>
        /// Adds the columns in the order Change, Status, Modified date, Modified by, then caches
        /// their names for BuildFilterFunction as a side effect.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            List<PlasticTableColumn> tableColumns = new List<PlasticTableColumn>();

            // The Change column is rendered in tooltip mode; its cells are built in
            // BuildCellRenderFunction with the owner's name as a second string.
            tableColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.Change),
                CHANGE_COLUMN_WIDTH,
                PlasticTableColumn.Render.Tooltip));
            // The Status column uses link rendering; its cells are the clickable cells built in
            // BuildCellRenderFunction.
            tableColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.Status),
                STATUS_COLUMN_WIDTH,
                PlasticTableColumn.Render.Link));
            tableColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn),
                DATE_MODIFIED_COLUMN_WIDTH,
                PlasticTableColumn.Render.OnlyText));
            tableColumns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedByColumn),
                OWNER_COLUMN_WIDTH,
                PlasticTableColumn.Render.OnlyText));

            PlasticTableColumn[] columns = tableColumns.ToArray();

            // This assignment is what BuildFilterFunction depends on, so the order of these calls
            // matters.
            mColumnNames = PlasticTableColumn.GetColumnNames(columns);

            return columns;
        }

        /// <summary>
        /// Maps each header string to a SummaryChangeComparer built with that same string, so the
        /// comparer knows which field to compare. The keys must match the names from BuildColumns
        /// exactly, since the table looks comparers up by column name.
        /// </summary>
        internal static Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Change>>
            BuildColumnComparers()
        {
            return new Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Change>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.Change),
                    new SummaryChangeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.Change)) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.Status),
                    new SummaryChangeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.Status)) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedByColumn),
                    new SummaryChangeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedByColumn)) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn),
                    new SummaryChangeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn)) },
            };
        }

        /// <summary>
        /// Returns the closure the table calls for each (column name, row) pair. Status, Change and
        /// Modified date each get their own kind of cell, and every other column name gets a plain
        /// cell. The delegate is stored in each Status cell and is called when its link is clicked.
        /// </summary>
        internal static Func<string, CommentSummaryData.Change, PlasticTableCell>
            BuildCellRenderFunction(ClickablePlasticTableCell<CommentSummaryData.Change>.OnLinkClicked
            onLinkClickedDelegate)
        {
            return (columnName, change) =>
            {
                // Text is worked out once, through the same GetColumnText used by search and
                // filtering, so the displayed text matches what the filter sees.
                string text = GetColumnText(change, columnName);

                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.Status))
                {
                    // The first argument is true only for NotApplied changes. Style and color come
                    // from GetStyle and GetColor; for example, Applied gives Regular style with
                    // Must color.
                    return new ClickablePlasticTableCell<CommentSummaryData.Change>(
                        change.ChangeStatus == CommentSummaryData.Change.Status.NotApplied,
                        text,
                        GetStyle(change.ChangeStatus),
                        GetColor(change.ChangeStatus),
                        onLinkClickedDelegate);
                }

                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.Change))
                {
                    // The Change cell carries the change text plus the owner's name.
                    return new PlasticTableCell(text, change.Owner.Name);
                }

                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn))
                {
                    // The date cell shows relative text from GetColumnText. Its second string is
                    // the time-ago tooltip formatted with the client's configured output date
                    // format, and it has no image.
                    return new PlasticTableCell(text,
                        Time.GetTimeAgoTooltip(
                            change.ModifiedDate,
                            ClientConfig.Get().GetClientConfigData().FindOutputDateFormat),
                        (Avalonia.Media.IImage)null,
                        PlasticTableCell.StyleType.Regular);
                }

                // Reached for Modified by and for any name that matches none of the branches
                // above; both get Regular style and color.
                return new PlasticTableCell(text,
                    PlasticTableCell.StyleType.Regular,
                    PlasticTableCell.ColorType.Regular);
            };
        }

        /// <summary>
        /// Search matches only the change text; owner, date and status are not part of the search
        /// value.
        /// </summary>
        internal static Func<CommentSummaryData.Change, string> BuildSearchValueFunction()
        {
            return (change) =>
            {
                return GetColumnText(change,
                    PlasticLocalization.GetString(PlasticLocalization.Name.Change));
            };
        }

        /// <summary>
        /// Applied maps to Must and NotApplied to MustNot; every other status, including
        /// ConflictWithOtherApplied, keeps the Regular color.
        /// </summary>
        static PlasticTableCell.ColorType GetColor(
            PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary.CommentSummaryData.Change.Status changeStatus)
        {
            if (changeStatus == PlasticGui.WorkspaceWindow.MergeRequest
                .ReviewChanges.Summary.CommentSummaryData.Change.Status.Applied)
                return PlasticTableCell.ColorType.Must;

            if (changeStatus == PlasticGui.WorkspaceWindow.MergeRequest
                .ReviewChanges.Summary.CommentSummaryData.Change.Status.NotApplied)
                return PlasticTableCell.ColorType.MustNot;

            return PlasticTableCell.ColorType.Regular;
        }

        /// <summary>
        /// Only ConflictWithOtherApplied gets the Link style; every other status renders as
        /// Regular.
        /// </summary>
        static PlasticTableCell.StyleType GetStyle(
            PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary.CommentSummaryData.Change.Status changeStatus)
        {
            if (changeStatus == PlasticGui.WorkspaceWindow.MergeRequest
                .ReviewChanges.Summary.CommentSummaryData.Change.Status.ConflictWithOtherApplied)
                return PlasticTableCell.StyleType.Link;

            return PlasticTableCell.StyleType.Regular;
        }

        /// <summary>
        /// Hands the table the Filter method of a TableFilter built over mColumnNames as it stands
        /// at this call. If BuildColumns has not run yet, the filter gets null.
        /// </summary>
        internal static Func<string, IList<CommentSummaryData.Change>, IList<CommentSummaryData.Change>>
            BuildFilterFunction()
        {
            return new TableFilter<CommentSummaryData.Change>(mColumnNames, GetColumnTextFunction()).Filter;
        }

        /// <summary>
        /// Adapts GetColumnText's (change, column) argument order to the (column, change) order
        /// that TableFilter takes.
        /// </summary>
        static Func<string, CommentSummaryData.Change, string> GetColumnTextFunction()
        {
            return (columnName, change) => { return GetColumnText(change, columnName); };
        }

        /// <summary>
        /// Picks the text by comparing the column name with each localized header in turn. Change
        /// gives ChangeText, Modified by gives the owner name, and Modified date gives relative
        /// time text.
        /// </summary>
        static string GetColumnText(
            CommentSummaryData.Change change,
            string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.Change))
            {
                return change.ChangeText;
            }

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedByColumn))
            {
                return change.Owner.Name;
            }

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ModifiedDateColumn))
            {
                return Time.GetTimeAgoString(change.ModifiedDate);
            }

            // The Status column falls through to here, and so does any unrecognized name. The text
            // is built from both the status and the changeset the change was applied in.
            return GetChangeStatusString.Get(change.ChangeStatus, change.AppliedInChangesetId);
        }
    }
}
