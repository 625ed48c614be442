/*
 * Wraps a generic table of lock rows in an overlay progress control and wires up its selection,
 * context-menu and key events. The columns, the per-column comparers and the cell renderer are all
 * keyed by localized column titles, so the three static builders must keep reading the same title
 * properties. Fill loads rows under the current filter string and ApplyFilter re-filters them
 * later. Dispose detaches the handlers the constructor attached, then disposes the table.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Locks;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    /// <summary>
    /// Table of the locks of a repository (item, status, owner, branch, date), narrowed by the
    /// filter entry; right click and the keyboard reach the locks menu.
    /// </summary>
    internal class LocksList : Panel, IFilterableTable, IDisposable
    {
        /// <summary>
        /// Implemented by the owner to react when the selected locks may have changed, after a user
        /// selection and after each Fill.
        /// </summary>
        internal interface ISelectionChangedListener
        {
            void OnSelectionChanged();
        }

        internal TreeDataGrid Table { get { return mTable.Table; } }
        internal OverlayProgressControl OverlayProgressControl { get { return mOverlayProgressControl; } }

        internal LocksList(
            RepositorySpec repSpec,
            LocksViewMenu menu,
            ISelectionChangedListener selectionChangedListener,
            Action<IEnumerable<LockInfo>> updateContent)
        {
            mRepSpec = repSpec;
            mMenu = menu;
            mSelectionChangedListener = selectionChangedListener;

            // The table gets the columns, renderer and comparers built below, and for each lock
            // its path, owner and branch name joined by single spaces; a lock on /src/a.cs by
            // owner1 on /main gives "/src/a.cs owner1 /main".
            mTable = new PlasticTable<LockInfo>(
                BuildColumns(),
                RenderCell,
                lockInfo => string.Join(" ", lockInfo.Path, lockInfo.Owner, lockInfo.BranchName),
                null,
                BuildColumnComparers(),
                null,
                -1,
                DateColumn,
                true,
                "LocksList",
                new Thickness(0),
                updateContent);

            mOverlayProgressControl = new OverlayProgressControl(mTable.Table);
            Children.Add(mOverlayProgressControl);

            mTable.Table.RowSelection.SelectionChanged += Table_SelectionChanged;
            // Handlers are attached through the exceptions catcher, and Dispose removes them
            // through the same catcher with the same methods.
            mEventExceptionsCatcher.AddHandler(
                mTable.Table, ContextRequestedEvent, Table_ContextRequested);
            mEventExceptionsCatcher.SetKeyDownEvent(mTable.Table, Table_KeyDown);
        }

        internal void Fill(List<LockInfo> locks, Filter filter)
        {
            mTable.FillEntriesAndSelectRows(locks, null, filter.FilterString);
            // Called explicitly so the listener runs once per fill, even if filling raised no
            // selection change.
            mSelectionChangedListener.OnSelectionChanged();
        }

        internal List<LockInfo> GetSelectedLocks()
        {
            return mTable.GetSelectedRows();
        }

        internal void UpdateRepSpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            mTable.ApplyFilter(filter);
        }

        public void Dispose()
        {
            // Handlers are detached before the table is disposed, one for one with the
            // constructor's wiring.
            mTable.Table.RowSelection.SelectionChanged -= Table_SelectionChanged;
            mEventExceptionsCatcher.RemoveHandler(
                mTable.Table, ContextRequestedEvent, Table_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mTable.Table, Table_KeyDown);
            mTable.Dispose();
        }

        void Table_SelectionChanged(object sender, EventArgs e)
        {
            mSelectionChangedListener.OnSelectionChanged();
        }

        void Table_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(mTable.Table, mMenu, (Control)sender, e);
        }

        void Table_KeyDown(object sender, KeyEventArgs e)
        {
            // The event is marked handled only when the menu consumed the key, so other keys keep
            // bubbling to parent controls.
            e.Handled = mMenu.ProcessKeyEvent(e);
        }

        static PlasticTableColumn[] BuildColumns()
        {
            // The widths add up to 800 units: item 300, status 90, owner 110, branch 160, date
            // 140.
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(ItemColumn, 300, PlasticTableColumn.Render.Text),
                new PlasticTableColumn(StatusColumn, 90, PlasticTableColumn.Render.Text),
                new PlasticTableColumn(OwnerColumn, 110, PlasticTableColumn.Render.Text),
                new PlasticTableColumn(BranchColumn, 160, PlasticTableColumn.Render.Text),
                new PlasticTableColumn(DateColumn, 140, PlasticTableColumn.Render.Text)
            };
        }

        static Dictionary<string, IComparer<LockInfo>> BuildColumnComparers()
        {
            // Status is compared by its text, so it sorts alphabetically by name rather than by
            // underlying value. The date is compared as a DateTime, so its order is chronological
            // and not that of its displayed text.
            return new Dictionary<string, IComparer<LockInfo>>
            {
                { ItemColumn, BuildPlasticTableComparer<LockInfo>.Build(PlasticTableColumn.Type.Text, l => l.Path) },
                { StatusColumn, BuildPlasticTableComparer<LockInfo>.Build(PlasticTableColumn.Type.Text, l => l.Status.ToString()) },
                { OwnerColumn, BuildPlasticTableComparer<LockInfo>.Build(PlasticTableColumn.Type.Text, l => l.Owner) },
                { BranchColumn, BuildPlasticTableComparer<LockInfo>.Build(PlasticTableColumn.Type.Text, l => l.BranchName) },
                { DateColumn, BuildPlasticTableComparer<LockInfo>.Build(PlasticTableColumn.Type.DateTime, l => l.Date) }
            };
        }

        static PlasticTableCell RenderCell(string columnName, LockInfo lockInfo)
        {
            // Column titles are compared as strings. The item column, and any title that matches
            // none of the four tests, fall through to the lock's path.
            if (columnName == StatusColumn)
                return new PlasticTableCell(lockInfo.Status.ToString());

            if (columnName == OwnerColumn)
                return new PlasticTableCell(lockInfo.Owner);

            if (columnName == BranchColumn)
                return new PlasticTableCell(lockInfo.BranchName);

            if (columnName == DateColumn)
                return new PlasticTableCell(lockInfo.Date.ToLocalTime().ToString("g"));

            return new PlasticTableCell(lockInfo.Path);
        }

        /// <summary>
        /// Each title is looked up again on every call; columns, comparers and cells line up only
        /// because they all read the same localization keys.
        /// </summary>
        static string ItemColumn { get { return PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn); } }
        static string StatusColumn { get { return PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn); } }
        static string OwnerColumn { get { return PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn); } }
        static string BranchColumn { get { return PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn); } }
        static string DateColumn { get { return PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn); } }

        RepositorySpec mRepSpec;

        readonly PlasticTable<LockInfo> mTable;
        readonly OverlayProgressControl mOverlayProgressControl;
        readonly LocksViewMenu mMenu;
        readonly ISelectionChangedListener mSelectionChangedListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
