/*
 * Supplies the configuration that the error table needs: a single text column headed by the
 * localized InitialColumn name, a sort comparer, a cell renderer, a search value and a filter. The
 * column title is used as the key that links the column to its comparer.
 */
using System;
using System.Collections.Generic;

using Avalonia.Media;
using PlasticGui;

using Codice.Client.Common;
using Codice.CM.Common;
using AppUiFramework.DataGrid.CellPanels;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal static class ErrorTableDefinition
    {
        internal static PlasticTableColumn[] BuildColumns()
        {
            var cols = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.InitialColumn),
                    PATH_COLUMN_WIDTH, new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Text })
            };

            return cols;
        }

        internal static Dictionary<string, System.Collections.Generic.IComparer<ItemError>> BuildColumnComparers()
        {
            // The key must match the column title from BuildColumns. Sorting compares the full
            // Path, not the relative path that is displayed.
            Dictionary<string, System.Collections.Generic.IComparer<ItemError>> result =
                new Dictionary<string, System.Collections.Generic.IComparer<ItemError>>
                {
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.InitialColumn),
                        BuildPlasticTableComparer<ItemError>.Build(
                            PlasticTableColumn.Type.Text, r => r.Path)
                    },
                };

            return result;
        }

        internal static Func<string, ItemError, PlasticTableCell>
            BuildCellRenderFunction(WorkspaceInfo wkInfo)
        {
            // Ignores the column name, since there is only one column. The cell shows the error
            // path relative to the workspace ClientPath.
            return (columnName, error) =>
            {
                return new PlasticTableCell(
                    WorkspacePath.GetWorkspaceRelativePath(wkInfo.ClientPath, error.Path));
            };
        }

        internal static Func<ItemError, string> BuildSearchValueFunction()
        {
            // Search matches the error message, which is not shown in the table.
            return error => error.Error.Message;
        }

        internal static Func<string, IList<ItemError>, IList<ItemError>> BuildFilterFunction()
        {
            // Returns the list unchanged, so no filter ever removes a row.
            return (columnName, errors) => errors;
        }

        internal const string NAME = "ErrorTable";
        const int PATH_COLUMN_WIDTH = 575;
    }
}
