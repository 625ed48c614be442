/*
 * Builds a right-click menu for the move-add directory conflict in the merge view, offering view
 * source, view destination and diff source with destination. The constructor builds the items and
 * the menu once. Popup and ProcessKeyEvent both refresh item visibility from the current selection
 * before the menu is shown or a shortcut runs. Each click handler forwards to the shared
 * IMergeViewMenuOperations, and Dispose unregisters the same handlers that BuildComponents
 * registered.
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
    internal class MoveAddMenu : MergeViewDirectoryConflictMenu.IDirectoryConflictMenu
    {
        ContextMenu MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Menu { get { return mMenu; } }

        internal MoveAddMenu(
            IMergeViewMenuOperations mergeViewMenuOperations)
        {
            // Stored before BuildComponents so the click handlers wired there have operations to
            // call.
            mMergeViewMenuOperations = mergeViewMenuOperations;

            BuildComponents();
        }

        /// <summary>
        /// Visibility is refreshed before opening, so the diff item matches the conflict that is
        /// selected now rather than when the menu was built.
        /// </summary>
        void MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Popup(Control control, Avalonia.Point position)
        {
            UpdateMenuItems();

            // A 1x1 rectangle at the given point anchors the menu at that exact position inside
            // the control.
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        bool MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Returns false without touching the items when no shortcut in this menu matches, so
            // the caller can handle the key elsewhere.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Each handler is unset with the same item and method pair passed to SetClickEvent in
        /// BuildComponents.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDiffSourceDestinationMenuItem, DiffSourceDestination_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mViewSourceMenuItem, ViewSource_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mViewDestinationMenuItem, ViewDestination_Click);
        }

        private void UpdateMenuItems()
        {
            // Assumes a conflict is selected and it carries a directory conflict, since both are
            // dereferenced without checks.
            SelectedMergeChangesGroupInfo info = mMergeViewMenuOperations.GetSelectedMergeChangesGroupInfo();
            // The diff entry shows only when the two sides are the same type; otherwise the menu
            // offers just the two view entries.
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
            mDiffSourceDestinationMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeViewMenuDiffSourceWithDestination));
            mEventExceptionsCatcher.SetClickEvent(mDiffSourceDestinationMenuItem, DiffSourceDestination_Click);

            mViewSourceMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeViewMenuViewSourceDir));
            mEventExceptionsCatcher.SetClickEvent(mViewSourceMenuItem, ViewSource_Click);

            mViewDestinationMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeViewMenuViewDstRevision));
            mEventExceptionsCatcher.SetClickEvent(mViewDestinationMenuItem, ViewDestination_Click);

            // List order sets display order: both view items come first and the diff item last,
            // unlike the creation order above.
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

        /// <summary>
        /// The field initializer runs before the constructor body, so the catcher exists when
        /// BuildComponents registers handlers.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly IMergeViewMenuOperations mMergeViewMenuOperations;
    }
}
