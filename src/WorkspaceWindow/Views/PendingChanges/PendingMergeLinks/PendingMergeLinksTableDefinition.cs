/*
 * Supplies what PlasticTable needs to show pending merge links in a single column: the column
 * definition, a sort comparer, a cell renderer and a search function. The comparer, renderer and
 * search function all read GetPendingMergeLinkText, so the text that is shown, sorted and searched
 * is the same string.
 */
using System;
using System.Collections.Generic;
using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.PendingMergeLinks
{
    internal class PendingMergeLinksTableDefinition
    {
        /// <summary>
        /// PendingMergeLinksArea passes this as the table name.
        /// </summary>
        internal const string NAME = "PendingMergeLinksTable";

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] plasticTableColumns = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PendingMergeLinkColumn),
                    NAME_COLUMN_WIDTH,
                    PlasticTableColumn.Render.WholeRow)
            };

            return plasticTableColumns;
        }

        internal static Dictionary<string, IComparer<MountPendingMergeLink>> BuildColumnComparers()
        {
            // The key is the same localized header used in BuildColumns, which ties this comparer
            // to the only column. Rows are compared as text.
            Dictionary<string, IComparer<MountPendingMergeLink>> columnComparers =
                new Dictionary<string, IComparer<MountPendingMergeLink>>
                {
                    { PlasticLocalization.GetString(PlasticLocalization.Name.PendingMergeLinkColumn),
                        BuildPlasticTableComparer<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink>.Build(
                            PlasticTableColumn.Type.Text, r => r.GetPendingMergeLinkText()) }
                };

            return columnComparers;
        }

        internal static Func<string,
            PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink,
            PlasticTableCell> BuildCellRenderFunction()
        {
            // The column name is ignored because there is one column, and every cell gets the same
            // PendingChanges icon next to the link text.
            return (columnName, pendingMergeLink) =>
            {
                return new PlasticTableCell(
                    pendingMergeLink.GetPendingMergeLinkText(),
                    PlasticImages.GetImage(PlasticImages.Name.PendingChanges));
            };
        }

        internal static Func<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink,
            string> BuildSearchValueFunction()
        {
            return (pendingMergeLink) =>
            {
                return pendingMergeLink.GetPendingMergeLinkText();
            };
        }

        /// <summary>
        /// Width of the single column, which BuildColumns sets to render as a whole row.
        /// </summary>
        const int NAME_COLUMN_WIDTH = 725;
    }
}
