/*
 * Describes the three-column summary table of review changes (change text, status, owner) as
 * static factories that ChangeListView passes into a PlasticTable. Columns are keyed by their
 * localized header text. The cell renderer, comparers, search and filter all reach row values
 * through GetColumnText by comparing that text. BuildColumns caches the header names in
 * mColumnNames, which BuildFilterFunction later hands to TableFilter, so BuildColumns has to run
 * first. The status column is rendered as a clickable cell whose style and color depend on the
 * change's status.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Summary;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Summary
{
    internal class ChangeListTableDefinition
    {
        internal const string NAME = "ChangeList";

        internal static PlasticTableColumn[] BuildColumns()
        {
            List<PlasticTableColumn> columns = new List<PlasticTableColumn>();

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangeListColumn),
                CHANGE_COLUMN_WIDTH,
                PlasticTableColumn.Render.Text));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.StatusEstable),
                STATUS_COLUMN_WIDTH,
                PlasticTableColumn.Render.Link));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.OwnerLabel),
                OWNER_COLUMN_WIDTH,
                PlasticTableColumn.Render.Tooltip));

            // Column names are stored here as a side effect so the filter built later covers the
            // same columns. Each call overwrites the shared static list.
            PlasticTableColumn[] resultingColumns = columns.ToArray();
            mColumnNames = PlasticTableColumn.GetColumnNames(resultingColumns);

            return resultingColumns;
        }

        /// <summary>
        /// Builds one SummaryChangeComparer per column, keyed and parameterized by the same
        /// localized header. Sorting by a header therefore picks the comparer that is told which
        /// field it compares.
        /// </summary>
        internal static Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Change>>
            BuildColumnComparers()
        {
            return new Dictionary<string, System.Collections.Generic.IComparer<CommentSummaryData.Change>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangeListColumn),
                    new SummaryChangeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ChangeListColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.StatusEstable),
                    new SummaryChangeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.StatusEstable))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.OwnerLabel),
                    new SummaryChangeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.OwnerLabel))
                }
            };
        }

        internal static Func<string, CommentSummaryData.Change, PlasticTableCell>
            BuildCellRenderFunction(ClickablePlasticTableCell<CommentSummaryData.Change>.OnLinkClicked onLinkClickedDelegate)
        {
            // Cells are chosen by header text. The status column becomes a clickable cell, and the
            // change column a cell that also carries the owner name. Any other header, which here
            // is only the owner column, gets a plain cell with normal style and color.
            return (columnName, change) =>
            {
                string text = GetColumnText(change, columnName);

                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.StatusEstable))
                {
                    // The first argument is true only for Applied changes. The delegate is the one
                    // ChangeListView uses to open the changeset where the change was applied.
                    return new ClickablePlasticTableCell<CommentSummaryData.Change>(
                        change.ChangeStatus == CommentSummaryData.Change.Status.Applied,
                        text,
                        GetStyle(change.ChangeStatus),
                        GetColor(change.ChangeStatus),
                        onLinkClickedDelegate);
                }

                if (columnName ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangeListColumn))
                {
                    return new PlasticTableCell(text, change.Owner.Name);
                }

                return new PlasticTableCell(
                    text, PlasticTableCell.StyleType.Normal, PlasticTableCell.ColorType.Normal);
            };
        }

        /// <summary>
        /// Only the change text is offered as the search value, so owner names and status strings
        /// do not match through this path. The filter from BuildFilterFunction covers all columns.
        /// </summary>
        internal static Func<CommentSummaryData.Change, string> BuildSearchValueFunction()
        {
            return change =>
            {
                return GetColumnText(
                    change,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangeListColumn));
            };
        }

        /// <summary>
        /// For example, a Pending change gets Warn and an Applied change gets Link. Discarded and
        /// any other status get Normal.
        /// </summary>
        static PlasticTableCell.ColorType GetColor(CommentSummaryData.Change.Status changeStatus)
        {
            if (changeStatus == CommentSummaryData.Change.Status.Pending)
                return PlasticTableCell.ColorType.Warn;

            if (changeStatus == CommentSummaryData.Change.Status.Applied)
                return PlasticTableCell.ColorType.Link;

            return PlasticTableCell.ColorType.Normal;
        }

        /// <summary>
        /// Only Discarded changes are underlined. Combined with GetColor, an Applied change gets
        /// the link color without an underline.
        /// </summary>
        static PlasticTableCell.StyleType GetStyle(CommentSummaryData.Change.Status changeStatus)
        {
            if (changeStatus == CommentSummaryData.Change.Status.Discarded)
                return PlasticTableCell.StyleType.Underlined;

            return PlasticTableCell.StyleType.Normal;
        }

        internal static Func<string, System.Collections.Generic.IList<CommentSummaryData.Change>,
            System.Collections.Generic.IList<CommentSummaryData.Change>> BuildFilterFunction()
        {
            // Reads mColumnNames as set by the most recent BuildColumns call. If BuildColumns has
            // not run, TableFilter receives null.
            return new TableFilter<CommentSummaryData.Change>(
                mColumnNames, GetColumnTextFunction()).Filter;
        }

        static Func<string, CommentSummaryData.Change, string> GetColumnTextFunction()
        {
            return (columnName, change) =>
            {
                return GetColumnText(change, columnName);
            };
        }

        /// <summary>
        /// Any header other than the change and owner columns falls through to the status text.
        /// That text is built from the status together with AppliedInChangesetId.
        /// </summary>
        static string GetColumnText(CommentSummaryData.Change change, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ChangeListColumn))
                return change.ChangeText;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.OwnerLabel))
                return change.Owner.Name;

            return GetChangeStatusString.Get(change.ChangeStatus, change.AppliedInChangesetId);
        }

        static List<string> mColumnNames;
        /// <summary>
        /// These widths are passed to the columns in BuildColumns. The change column gets the most
        /// room: 500, against 150 for status and 200 for owner.
        /// </summary>
        const int CHANGE_COLUMN_WIDTH = 500;
        const int STATUS_COLUMN_WIDTH = 150;
        const int OWNER_COLUMN_WIDTH = 200;
    }
}
