/*
 * Supplies the merge view's context menu for a divergent-move directory conflict, with a single
 * item that opens the source revision through IMergeViewMenuOperations. The menu is built once in
 * the constructor and reused. The interface members let the caller pop it up at a point or route
 * key presses to its shortcuts, and Dispose detaches the item's click handler.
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
    internal class DivergentMoveMenu :
        MergeViewDirectoryConflictMenu.IDirectoryConflictMenu
    {
        ContextMenu MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Menu
        {
            get { return mMenu; }
        }

        internal DivergentMoveMenu(
            IMergeViewMenuOperations mergeViewMenuOperations)
        {
            mMergeViewMenuOperations = mergeViewMenuOperations;
            BuildComponents();
        }

        void MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.Popup(Control control, Point position)
        {
            // A 1x1 rectangle at the given point anchors the menu at that spot relative to
            // control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        bool MergeViewDirectoryConflictMenu.IDirectoryConflictMenu.ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Returns false without acting when the menu has no shortcut for this key, leaving the
            // key to the caller. Returning true means the shortcut was dispatched.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mViewSourceMenuItem, ViewSource_Click);
        }

        void ViewSource_Click(object sender, RoutedEventArgs e)
        {
            mMergeViewMenuOperations.OpenSrcRevision();
        }

        void BuildComponents()
        {
            mViewSourceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewSourceMenuItem));

            mEventExceptionsCatcher.SetClickEvent(
                mViewSourceMenuItem, ViewSource_Click);

            mMenu = MenuBuilder.BuildMenu(new System.Collections.Generic.List<Control>()
            {
                mViewSourceMenuItem
            });
        }

        ContextMenu mMenu;
        MenuItem mViewSourceMenuItem;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IMergeViewMenuOperations mMergeViewMenuOperations;
    }
}
