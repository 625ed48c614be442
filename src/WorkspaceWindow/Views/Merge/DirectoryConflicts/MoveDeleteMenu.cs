/*
 * Provides the context menu for a move-delete directory conflict in the merge view, with entries
 * to view the source, view the destination and diff the two. All three items and the menu are
 * built once in the constructor. Showing the menu or handling a shortcut first recomputes whether
 * the diff entry is visible from the selected conflict. Click handlers delegate to
 * IMergeViewMenuOperations, and Dispose removes each handler registered at build time.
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
    internal class MoveDeleteMenu : MergeViewDirectoryConflictMenu.IDirectoryConflictMenu
    {
        ContextMenu MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Menu { get { return mMenu; } }

        internal MoveDeleteMenu(
            IMergeViewMenuOperations mergeViewMenuOperations)
        {
            // Must be set before BuildComponents, because the handlers registered there call
            // through this field.
            mMergeViewMenuOperations = mergeViewMenuOperations;

            BuildComponents();
        }

        /// <summary>
        /// UpdateMenuItems runs first so a menu reused across selections never shows a stale diff
        /// entry.
        /// </summary>
        void MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Popup(Control control, Avalonia.Point position)
        {
            UpdateMenuItems();

            // Places the popup at a single-pixel rectangle at the requested point relative to the
            // control.
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        bool MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // A non-matching key is reported as unhandled and leaves the menu untouched.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Visibility is updated before dispatch so the shortcut acts on the same item state
            // the popup would show.
            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Unregisters the three click handlers using the same item and handler pairs used when
        /// wiring them.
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
            // Hides the diff entry when source and destination differ in type; this needs a
            // selected conflict with a non-null directory conflict.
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
            // This item uses the move-delete variant of the diff label, while the click handler is
            // the same as in the other conflict menus.
            mDiffSourceDestinationMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeViewMenuDiffSourceWithDestinationMoveDelete));
            mEventExceptionsCatcher.SetClickEvent(mDiffSourceDestinationMenuItem, DiffSourceDestination_Click);

            mViewSourceMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeViewMenuViewSourceRevision));
            mEventExceptionsCatcher.SetClickEvent(mViewSourceMenuItem, ViewSource_Click);

            mViewDestinationMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeViewMenuViewDstKeep));
            mEventExceptionsCatcher.SetClickEvent(mViewDestinationMenuItem, ViewDestination_Click);

            // Items appear as view source, view destination, then diff, regardless of the order
            // they were created in.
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
