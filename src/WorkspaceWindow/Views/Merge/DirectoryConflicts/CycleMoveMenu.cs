/*
 * Provides a context menu for a selected directory conflict with three actions: open the source
 * revision, open the destination revision, or diff the two. Each action is passed to the
 * IMergeViewMenuOperations given at construction. The items are built once in the constructor,
 * with their click handlers registered through an EventExceptionsCatcher, and Dispose removes
 * those same handlers. Before the menu pops up or handles a shortcut, the visibility of the diff
 * item is refreshed from the current selection, so it shows only when source and destination are
 * the same type.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Merge;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge.DirectoryConflicts
{
    internal class CycleMoveMenu :
        MergeViewDirectoryConflictMenu.IDirectoryConflictMenu
    {
        Avalonia.Controls.ContextMenu MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Menu { get { return mMenu; } }

        internal CycleMoveMenu(IMergeViewMenuOperations mergeViewMenuOperations)
        {
            mMergeViewMenuOperations = mergeViewMenuOperations;

            BuildComponents();
        }

        void MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Popup(
            Control control,
            Point position)
        {
            UpdateMenuItems();

            // A 1x1 placement rectangle anchors the popup at the requested point rather than at
            // the control's bounds.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        bool MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Returning false lets the caller handle keys that match no item here; visibility is
            // refreshed only for matching keys and before dispatch, so the diff shortcut follows
            // the current selection.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(
                    mMenu, keyEvent))
                return false;

            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// The owner must call this to detach the handlers registered in BuildComponents; each
        /// Unset call mirrors one Set call there.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDiffSourceDestinationMenuItem, DiffSourceDestination_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mViewSourceMenuItem, ViewSource_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mViewDestinationMenuItem, ViewDestination_Click);
        }

        void UpdateMenuItems()
        {
            // Precondition: the selection holds a conflict whose DirectoryConflict is set, since
            // the chain is dereferenced directly.
            SelectedMergeChangesGroupInfo selectedMergeGroupInfo = mMergeViewMenuOperations.GetSelectedMergeChangesGroupInfo();

            mDiffSourceDestinationMenuItem.IsVisible = selectedMergeGroupInfo.
                SelectedConflict.DirectoryConflict.SourceAndDestinationAreSameType();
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
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffSourceToDstActionButton));
            mEventExceptionsCatcher.SetClickEvent(mDiffSourceDestinationMenuItem, DiffSourceDestination_Click);

            mViewSourceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenSourceMergeBtn));
            mEventExceptionsCatcher.SetClickEvent(mViewSourceMenuItem, ViewSource_Click);

            mViewDestinationMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenDestinationMergeBtn));
            mEventExceptionsCatcher.SetClickEvent(mViewDestinationMenuItem, ViewDestination_Click);

            // The list order sets the menu order (view source, view destination, then diff), not
            // the order in which the items were built.
            List<Control> items = new List<Control>();
            items.Add(mViewSourceMenuItem);
            items.Add(mViewDestinationMenuItem);
            items.Add(mDiffSourceDestinationMenuItem);

            mMenu = MenuBuilder.BuildMenu(items);
        }

        ContextMenu mMenu;
        MenuItem mDiffSourceDestinationMenuItem;
        MenuItem mViewSourceMenuItem;
        MenuItem mViewDestinationMenuItem;

        readonly IMergeViewMenuOperations mMergeViewMenuOperations;
        /// <summary>
        /// Initialized with the field so it already exists when the constructor calls
        /// BuildComponents.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
