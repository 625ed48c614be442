using System.Collections.Generic;

using Codice.CM.Common;

using AppUiFramework.DataGrid.Table;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    /// <summary>
    /// The objects selected in a query view's table and the repository of each: a row that
    /// carries its own repository (a query over several) answers it, any other row the view's.
    /// </summary>
    internal static class QueryViewTableSelection
    {
        internal static T GetSelectedInfo<T>(PlasticTable<object> table) where T : class
        {
            object row = table.GetSelectedRow();

            return row == null ? null : QueryViewTableDefinition.GetRepObject(row) as T;
        }

        internal static List<T> GetSelectedInfos<T>(PlasticTable<object> table) where T : class
        {
            List<T> result = new List<T>();

            foreach (object row in table.GetSelectedRows())
                result.Add(QueryViewTableDefinition.GetRepObject(row) as T);

            return result;
        }

        internal static RepositorySpec GetSelectedRepository(
            PlasticTable<object> table, PlasticGui.IGetRepositorySpec getRepositorySpec)
        {
            object row = table.GetSelectedRow();

            return row == null ?
                null : QueryViewTableDefinition.GetRepSpec(row, getRepositorySpec);
        }

        internal static List<RepositorySpec> GetSelectedRepositories(
            PlasticTable<object> table, PlasticGui.IGetRepositorySpec getRepositorySpec)
        {
            List<RepositorySpec> result = new List<RepositorySpec>();

            foreach (object row in table.GetSelectedRows())
                result.Add(QueryViewTableDefinition.GetRepSpec(row, getRepositorySpec));

            return result;
        }
    }
}
