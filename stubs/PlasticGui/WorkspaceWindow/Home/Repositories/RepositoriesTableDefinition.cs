// Stand-in for the GUI library's columns of the repositories table: name and server, sorted and
// filtered by their text.
using System;
using System.Collections.Generic;

using AppUiFramework.DataGrid.CellPanels;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public static class RepositoriesTableDefinition
    {
        public static PlasticTableColumn[] BuildColumns()
        {
            return new[]
            {
                new PlasticTableColumn(NameColumn, 0, new[] { PlasticTableColumn.Render.Autoexpanded }),
                new PlasticTableColumn(ServerColumn, SERVER_WIDTH, new[] { PlasticTableColumn.Render.Normal })
            };
        }

        public static Func<string, RepositoryInfo, PlasticTableCell> BuildCellRenderFunction()
        {
            return (column, repository) => new PlasticTableCell(GetColumnText(column, repository));
        }

        public static Func<RepositoryInfo, string> BuildSearchValueFunction()
        {
            return repository => repository.Name;
        }

        public static Dictionary<string, IComparer<RepositoryInfo>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<RepositoryInfo>>
            {
                { NameColumn, BuildPlasticTableComparer<RepositoryInfo>.Build(
                    PlasticTableColumn.Type.Name, r => GetColumnText(NameColumn, r)) },
                { ServerColumn, BuildPlasticTableComparer<RepositoryInfo>.Build(
                    PlasticTableColumn.Type.String, r => GetColumnText(ServerColumn, r)) }
            };
        }

        public static Func<string, IList<RepositoryInfo>, IList<RepositoryInfo>> BuildFilterFunction()
        {
            return new TableFilter<RepositoryInfo>(
                new List<string> { NameColumn, ServerColumn }, GetColumnText).Filter;
        }

        static string GetColumnText(string column, RepositoryInfo repository)
        {
            return column == ServerColumn ? repository.Server : repository.Name;
        }

        static string NameColumn { get { return PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn); } }
        static string ServerColumn { get { return PlasticLocalization.GetString(PlasticLocalization.Name.ServerLabel); } }

        const double SERVER_WIDTH = 200;
    }
}
