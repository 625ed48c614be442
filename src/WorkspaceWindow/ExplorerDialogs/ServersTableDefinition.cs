/*
 * Describes the single-column server table: its column, cell rendering, sorting, search and text
 * filtering, all keyed by the localized server-address header. BuildColumns stores the column
 * names in a static field that BuildFilterFunction reads, so the columns must be built first.
 */
using System;
using System.Collections.Generic;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    internal class ServersTableDefinition
    {
        internal const string EXPLORER_NAME = "ServersExplorerTable";

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] columns = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ServerAddressHeader),
                    SERVER_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Text })
            };

            // Stored for BuildFilterFunction to use; until this line runs, mColumnNames is null.
            mColumnNames = PlasticTableColumn.GetColumnNames(columns);
            return columns;
        }

        internal static Dictionary<string, IComparer<string>> BuildColumnComparers()
        {
            // Keyed by the same localized header that names the column, so the comparer is found
            // for that column. Rows compare as plain strings using the server text itself.
            return new Dictionary<string, IComparer<string>>
                {
                    {
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ServerAddressHeader),
                        BuildPlasticTableComparer<string>.Build(
                            PlasticTableColumn.Type.String,
                            server => server)
                    }
                };
        }

        internal static Func<string, string, PlasticTableCell> BuildCellRenderFunction()
        {
            // The column argument is ignored: every cell shows the server string with the server
            // icon.
            return (tableColumn, serverName) =>
                new PlasticTableCell(
                    serverName,
                    PlasticImages.GetImage(PlasticImages.Name.ServerTable),
                    PlasticTableCell.StyleType.Default,
                    PlasticTableCell.ColorType.Default);
        }

        internal static Func<string, string> BuildSearchValueFunction()
        {
            return servername => servername;
        }

        internal static Func<string, IList<string>, IList<string>> BuildFilterFunction()
        {
            // Reads mColumnNames at call time, so BuildColumns must have run first.
            return new PlasticGui.TableFilter<string>(mColumnNames,
                GetColumnTextFunction()).Filter;
        }

        static Func<string, string, string> GetColumnTextFunction()
        {
            return (columnName, server) =>
                GetColumnText(columnName, server);
        }

        /// <summary>
        /// Returns the row's server text only for the address column; any other identifier yields
        /// an empty string.
        /// </summary>
        public static string GetColumnText(string columnIdentifier, string server)
        {
            if (columnIdentifier == PlasticLocalization.GetString(
                PlasticLocalization.Name.ServerAddressHeader))
            {
                return server;
            }

            return string.Empty;
        }

        static List<string> mColumnNames;

        const int SERVER_COLUMN_WIDTH = 558;
    }
}
