/*
 * Supplies the context menu for a moved evil twin directory conflict in the merge view, with
 * entries to view the source, view the destination and diff source against destination.
 * Construction builds the items and the menu a single time. Before any popup or shortcut, the diff
 * entry's visibility is set from the currently selected conflict. Clicks are forwarded to the
 * shared IMergeViewMenuOperations instance, and Dispose detaches the handlers added during
 * construction.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Merge;


namespace PlasticAvalonia.WorkspaceWindow.Views.Merge.DirectoryConflicts
{
    internal class MovedEvilTwinMenu : MergeViewDirectoryConflictMenu.IDirectoryConflictMenu
    {
        ContextMenu MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Menu { get { return mMenu; } }

        internal MovedEvilTwinMenu(
            IMergeViewMenuOperations mergeViewMenuOperations)
        {
            // The operations reference is assigned ahead of BuildComponents so every handler wired
            // there can use it.
            mMergeViewMenuOperations = mergeViewMenuOperations;

            BuildComponents();
        }

        /// <summary>
        /// Refreshing first keeps the diff entry in step with the selection at the moment the menu
        /// opens.
        /// </summary>
        void MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Popup(Control control, Avalonia.Point position)
        {
            UpdateMenuItems();

            // The zero-area-like 1x1 placement rectangle makes the menu open at the pointer
            // position instead of at the control's bounds.
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        bool MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // When the key maps to no item here, the method returns false and the menu state is
            // left unchanged.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // The same refresh as Popup, so a hidden diff item is also hidden for shortcut
            // handling.
            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Removes the click handlers registered in BuildComponents, passing each item with its
        /// matching method.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDiffSourceDestinationMenuItem, DiffSourceDestination_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mViewSourceMenuItem, ViewSource_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mViewDestinationMenuItem, ViewDestination_Click);
        }

        private void UpdateMenuItems()
        {
            SelectedMergeChangesGroupInfo info = mMergeViewMenuOperations.GetSelectedMergeChangesGroupInfo();
            // The diff entry is visible only for same-type sides; a missing selection or directory
            // conflict would fail here.
            mDiffSourceDestinationMenuItem.IsVisible = info.SelectedConflict.DirectoryConflict.SourceAndDestinationAreSameType();
        }

        private void ViewDestination_Click(object sender, RoutedEventArgs e)
        {
            mMergeViewMenuOperations.OpenDstRevision();
        }

        private void ViewSource_Click(object sender, RoutedEventArgs e)
        {
            mMergeViewMenuOperations.OpenSrcRevision();
        }

        private void DiffSourceDestination_Click(object sender, RoutedEventArgs e)
        {
            mMergeViewMenuOperations.DiffSourceWithDestination();
        }

        private void BuildComponents()
        {
            // Labels use the evil twin variants of the localized strings; the handlers are the
            // same three operations as the other menus.
            mDiffSourceDestinationMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeViewMenuDiffSourceWithDestinationEvilTwin));
            mEventExceptionsCatcher.SetClickEvent(mDiffSourceDestinationMenuItem, DiffSourceDestination_Click);

            mViewSourceMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeViewMenuViewSourceDirEvilTwin));
            mEventExceptionsCatcher.SetClickEvent(mViewSourceMenuItem, ViewSource_Click);

            mViewDestinationMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeViewMenuViewDstRevisionEvilTwin));
            mEventExceptionsCatcher.SetClickEvent(mViewDestinationMenuItem, ViewDestination_Click);

            // Final order is view source, view destination, then diff, which differs from creation
            // order.
            List<Control> menuItems = new List<Control>();
            menuItems.Add(mViewSourceMenuItem);
            menuItems.Add(mViewDestinationMenuItem);
            menuItems.Add(mDiffSourceDestinationMenuItem);

            mMenu = MenuBuilder.BuildMenu(menuItems);
        }

        Avalonia.Controls.MenuItem mDiffSourceDestinationMenuItem;
        Avalonia.Controls.MenuItem mViewSourceMenuItem;
        Avalonia.Controls.MenuItem mViewDestinationMenuItem;

        Avalonia.Controls.ContextMenu mMenu;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly IMergeViewMenuOperations mMergeViewMenuOperations;
    }
}
