/*
 * Connects the search results table to the search box and to item navigation. The search box
 * passes its key events to ProcessSearchFieldKeyDown. Enter opens the selected result, Down with
 * nothing selected selects the first row, and Up or Down otherwise are raised again on the grid.
 * On the grid, moving the pointer selects the row under it, clicking a row cancels the search box
 * with closePopover set and opens the selected result, and Escape returns focus to the search box.
 * Opening always goes through ItemsNavigator.ExpandToItem. Grid handlers are attached in
 * BuildComponents and detached in Dispose through one EventExceptionsCatcher.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.VisualTree;

using AppUiFramework.Exceptions;

using PlasticGui.WorkspaceWindow.Items;
using Codice.Client.Common;
using Avalonia;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Search
{
    internal class ItemSearchViewController : IDisposable
    {
        internal TreeDataGrid Table { get { return mTable.Table; } }

        /// <summary>
        /// Implemented by the owner of the search box. Text is read for match highlighting,
        /// FocusSearchTextBox is called on Escape and Cancel on a row click.
        /// </summary>
        internal interface IFocusSearchTextBox
        {
            string Text { get; }
            void FocusSearchTextBox(bool bCloseResults);
            void Cancel(bool closePopover);
        }

        internal ItemSearchViewController(
            ISearchResultPathFormatter pathFormatter,
            ItemsNavigator navigator,
            IFocusSearchTextBox focusSearchTextBox)
        {
            mPathFormatter = pathFormatter;
            mItemSearchNavigator = navigator;

            mFocusSearchTextBox = focusSearchTextBox;

            BuildComponents();
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mTable.Table, Table_KeyDown);
            mEventExceptionsCatcher.UnsetPointerPressedEvent(
                mTable.Table, Table_PointerPressed);

            mEventExceptionsCatcher.UnsetPointerMovedEvent(
                mTable.Table, Table_PointerMoved);
        }

        /// <summary>
        /// A null list is treated as empty. The selected index is read before the items are
        /// replaced and selected again afterwards, with row 0 as the default. For example, if row 2
        /// is selected and a new list of 5 results arrives, row 2 of the new list becomes selected.
        /// </summary>
        internal void Update(List<PathSearchResult> results)
        {
            if (results == null)
                results = new List<PathSearchResult>();

            IndexPath selection = mTable.Table.RowSelection.SelectedIndex >= 0 ?
                mTable.Table.RowSelection.SelectedIndex : new IndexPath(0);
            
            mTable.Update(results);

            mTable.Table.RowSelection.Select(selection);
        }

        internal void ProcessSearchFieldKeyDown(KeyEventArgs e)
        {
            // Only Up, Down and Enter are handled; any other key is left for the search box to
            // handle as typing.
            if (e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Enter)
                return;

            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                NavigateToSelectedItem();
                return;
            }

            // With no selection, Down selects the first row and marks the event handled instead of
            // passing it to the grid.
            if (e.Key == Key.Down && mTable.Table.RowSelection.SelectedItem == null)
            {
                e.Handled = true;
                mTable.Table.RowSelection.Select(new IndexPath(0));
                return;
            }

            // The remaining cases are Up, and Down with a row already selected; they are raised
            // again on the grid so its own key handling moves the selection.
            mTable.Table.RaiseEvent(e);
        }

        internal void NavigateToSelectedItem()
        {
            // The cast holds because the table source is typed to PathSearchResult.
            PathSearchResult item =
                (PathSearchResult)mTable.Table.RowSelection.SelectedItem;

            if (item == null)
                return;

            mItemSearchNavigator.ExpandToItem(item);
        }

        /// <summary>
        /// Hit-tests the press position, so presses on empty grid space outside any row are
        /// ignored. Opening uses the current selection, which Table_PointerMoved keeps on the row
        /// under the pointer.
        /// </summary>
        void Table_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            Point sourcePoint =
                e.GetPosition(mTable.Table);

            Visual visual =
                mTable.Table.GetVisualAt(sourcePoint);

            if (visual?.FindAncestorOfType<TreeDataGridRow>() == null)
                return;

            mFocusSearchTextBox.Cancel(true);
            NavigateToSelectedItem();
        }

        /// <summary>
        /// Escape moves focus back to the search box with bCloseResults set to true; other keys
        /// keep the grid's default handling.
        /// </summary>
        void Table_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                mFocusSearchTextBox.FocusSearchTextBox(true);
                e.Handled = true;
            }
        }

        /// <summary>
        /// TryGetRow finds the row that holds the control under the pointer. Its visual row index
        /// is then converted to the model IndexPath the selection expects.
        /// </summary>
        void Table_PointerMoved(object sender, PointerEventArgs e)
        {
            Control control = e.Source as Control;
            if (control == null)
                return;

            if (!mTable.Table.TryGetRow(control, out TreeDataGridRow row))
                return;

            IndexPath tableRow = mTable.Table.Rows.RowIndexToModelIndex(row.RowIndex);

            mTable.Table.RowSelection.Select(tableRow);
        }

        void BuildComponents()
        {
            // The lambda reads Text on each call, so cells built later use the current search text
            // rather than the text at construction.
            mTable = new ItemSearchResultsTable(
            mPathFormatter,
            () => mFocusSearchTextBox.Text);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mTable.Table, Table_KeyDown);
            mEventExceptionsCatcher.SetPointerPressedEvent(
                mTable.Table, Table_PointerPressed);
            mEventExceptionsCatcher.SetPointerMovedEvent(
                mTable.Table, Table_PointerMoved);
        }

        ItemSearchResultsTable mTable;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly ISearchResultPathFormatter mPathFormatter;
        readonly ItemsNavigator mItemSearchNavigator;

        readonly IFocusSearchTextBox mFocusSearchTextBox;
    }
}
