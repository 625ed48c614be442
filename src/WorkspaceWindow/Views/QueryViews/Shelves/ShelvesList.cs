/*
 * Holds the table of the shelves view and the repository passed to the last Fill. The shared
 * column, render, search and filter builders get this list as their IGetRepositorySpec, so they
 * read that repository when they run. The owning view fills the list with query rows and the
 * current filter, then reads or changes the selection. Each row is either a ChangesetInfo or a
 * ViewQueryResult.ExtendedRepObjectInfo wrapping one, and GetShelve unwraps both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.DataGrid.Table;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves
{
    /// <summary>
    /// The list of the shelves view: one row per shelve, newest first as the fill gives them,
    /// narrowed by the text filter.
    /// </summary>
    internal class ShelvesList : QueryViewTableDefinition.IGetRepositorySpec, IDisposable
    {
        internal TreeDataGrid Table { get { return mTable.Table; } }
        internal PlasticTable<object> PlasticTable { get { return mTable; } }

        internal ShelvesList(Action<IEnumerable<object>> updateContent)
        {
            string nameColumn = PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn);

            // The builders keep a reference to this list and ask it for mRepSpec each time they
            // render or filter, so they see null until the first Fill. updateContent goes to the
            // table unchanged.
            mTable = new PlasticTable<object>(
                QueryViewTableDefinition.BuildColumns(ViewType.ShelvesView),
                QueryViewTableDefinition.BuildCellRenderFunction(
                    this, PlasticImages.Name.Csets16, nameColumn),
                QueryViewTableDefinition.BuildSearchValueFunction(this, nameColumn),
                EqualityComparer<object>.Default,
                null,
                QueryViewTableDefinition.BuildFilterFunction(this),
                -1,
                null,
                false,
                "ShelvesList",
                new Thickness(0),
                updateContent);
        }

        internal void Fill(List<object> shelves, Filter filter, RepositorySpec repSpec)
        {
            // Set before filling, so any render the fill triggers already reads the new
            // repository.
            mRepSpec = repSpec;
            mTable.FillEntriesAndSelectRows(shelves, null, filter.FilterString);
        }

        internal void ClearSelection()
        {
            mTable.Table.RowSelection.Clear();
        }

        internal void SelectShelve(ChangesetInfo shelve)
        {
            // Matches rows by ChangesetId in the table's source items. A shelve that is no longer
            // listed gives index -1, and the current selection is left as it is.
            List<object> rows = ((IEnumerable<object>)mTable.Table.Source.Items).ToList();

            int index = rows.FindIndex(r => GetShelve(r).ChangesetId == shelve.ChangesetId);

            if (index >= 0)
                mTable.Table.RowSelection.Select(new IndexPath(index));
        }

        internal ChangesetInfo GetSelectedShelve()
        {
            object row = mTable.GetSelectedRow();
            return row == null ? null : GetShelve(row);
        }

        RepositorySpec QueryViewTableDefinition.IGetRepositorySpec.Get()
        {
            return mRepSpec;
        }

        public void Dispose()
        {
            mTable.Dispose();
        }

        static ChangesetInfo GetShelve(object row)
        {
            // Any row that is neither a wrapper nor a ChangesetInfo makes the cast throw
            // InvalidCastException.
            ViewQueryResult.ExtendedRepObjectInfo extended = row as ViewQueryResult.ExtendedRepObjectInfo;

            return (ChangesetInfo)(extended != null ? extended.RepObjectInfo : row);
        }

        RepositorySpec mRepSpec;

        readonly PlasticTable<object> mTable;
    }
}
