/*
 * Supplies the merge view's context menu for an evil-twin directory conflict: open the source
 * revision, open the destination revision, and diff source with destination, each forwarded to
 * IMergeViewMenuOperations. The menu is built once in the constructor. Before each popup and each
 * shortcut it handles, UpdateMenuItems reads the current selection and shows the diff item only
 * when source and destination are of the same type. Dispose removes the three click handlers added
 * in BuildComponents.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework.Menu;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge.DirectoryConflicts
{
    internal class EvilTwinMenu :
        MergeViewDirectoryConflictMenu.IDirectoryConflictMenu
    {
        ContextMenu MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Menu
        {
            get { return mMenu; }
        }

        internal EvilTwinMenu(
            IMergeViewMenuOperations mergeViewMenuOperations)
        {
            mMergeViewMenuOperations = mergeViewMenuOperations;
            BuildComponents();
        }

        void MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Popup(Control control, Point position)
        {
            // Refreshes the diff item's visibility first, so the menu matches the conflict
            // selected now rather than the one selected when it was last shown.
            UpdateMenuItems();

            // A 1x1 rectangle at the given point anchors the menu at that spot relative to
            // control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        bool MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Keys without a shortcut in this menu return false before any selection lookup takes
            // place.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Refreshes visibility just before dispatching, so the shortcut is handled against the
            // current selection's conflict.
            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffSourceDestinationMenuItem,
                DiffSourceDestination_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mViewSourceMenuItem, ViewSource_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mViewDestinationMenuItem, ViewDestination_Click);
        }

        void UpdateMenuItems()
        {
            // Expects the selection to hold a conflict with a directory conflict, as both are
            // dereferenced without checks.
            SelectedMergeChangesGroupInfo selectionGroupInfo =
                mMergeViewMenuOperations.GetSelectedMergeChangesGroupInfo();

            // Visible only when source and destination are the same type. For other conflicts the
            // diff item is hidden and only the two open items show.
            mDiffSourceDestinationMenuItem.IsVisible =
                selectionGroupInfo.SelectedConflict.DirectoryConflict
                    .SourceAndDestinationAreSameType();
        }

        void ViewDestination_Click(object sender, RoutedEventArgs e)
        {
            mMergeViewMenuOperations.OpenDstRevision();
        }

        void ViewSource_Click(object sender, RoutedEventArgs e)
        {
            mMergeViewMenuOperations.OpenSrcRevision();
        }

        void DiffSourceDestination_Click(object sender, RoutedEventArgs e)
        {
            mMergeViewMenuOperations.DiffSourceWithDestination();
        }

        void BuildComponents()
        {
            mDiffSourceDestinationMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffSourceVsDestinationMenuItem));

            mEventExceptionsCatcher.SetClickEvent(
                mDiffSourceDestinationMenuItem,
                DiffSourceDestination_Click);

            mViewSourceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenSourceInUI));

            mEventExceptionsCatcher.SetClickEvent(
                mViewSourceMenuItem, ViewSource_Click);

            mViewDestinationMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenDestinationInUI));

            mEventExceptionsCatcher.SetClickEvent(
                mViewDestinationMenuItem, ViewDestination_Click);

            // The menu shows source, destination, then diff, an order that differs from the order
            // the items are created above.
            mMenu = MenuBuilder.BuildMenu(new System.Collections.Generic.List<Control>()
            {
                mViewSourceMenuItem,
                mViewDestinationMenuItem,
                mDiffSourceDestinationMenuItem
            });
        }

        ContextMenu mMenu;
        MenuItem mDiffSourceDestinationMenuItem;
        MenuItem mViewSourceMenuItem;
        MenuItem mViewDestinationMenuItem;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IMergeViewMenuOperations mMergeViewMenuOperations;
    }
}
