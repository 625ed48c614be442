/*
 * Context menu for the locks list with Release and Remove items, driven by the ILockMenuOperations
 * given at construction. Before it pops up or handles a keyboard shortcut, it asks those
 * operations for the selected locks' statuses. It then enables only the items LockMenuUpdater
 * allows, so shortcuts follow the same rules as clicks. Item clicks forward to ReleaseLocks or
 * RemoveLocks, and Dispose detaches the click handlers.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using PlasticGui.WorkspaceWindow.Locks;
using AppUiFramework.DataGrid;
using AppUiFramework.Menu;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    internal class LocksViewMenu : ProcessDataGridEvent.IPlasticContextMenu
    {
        internal ContextMenu Menu { get => mMenu; }
        public MenuItem ReleaseLockMenuItem { get => mReleaseLockMenuItem; }
        public MenuItem RemoveLockMenuItem { get => mRemoveLockMenuItem; }

        internal LocksViewMenu(ILockMenuOperations locksViewMenuOperations)
        {
            mLocksViewMenuOperations = locksViewMenuOperations;

            BuildComponents();
        }

        void ProcessDataGridEvent.IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Items are refreshed on every popup, because the selection may have changed since the
            // last one.
            UpdateMenuItems();

            // A 1x1 placement rectangle at the given point anchors the menu where the user
            // clicked, relative to the control.
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));

            mMenu.Open(control);
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Returns false for keys that no menu item binds, leaving the event to other handlers.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Enabled states are refreshed before ForKeyEvent runs, so it sees the current
            // selection's allowed operations.
            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            // True marks the key as handled whenever a matching shortcut exists.
            return true;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mReleaseLockMenuItem, ReleaseLocks_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRemoveLockMenuItem, RemoveLocks_Click);
        }

        void UpdateMenuItems()
        {
            LockMenuOperations availableOperations =
                LockMenuUpdater.GetAvailableMenuOperations(mLocksViewMenuOperations.GetSelectedLocksStatus());

            mReleaseLockMenuItem.IsEnabled = availableOperations.HasFlag(LockMenuOperations.Release);
            mRemoveLockMenuItem.IsEnabled = availableOperations.HasFlag(LockMenuOperations.Remove);
        }

        void ReleaseLocks_Click(object sender, EventArgs args)
        {
            mLocksViewMenuOperations.ReleaseLocks();
        }

        void RemoveLocks_Click(object sender, EventArgs args)
        {
            mLocksViewMenuOperations.RemoveLocks();
        }

        void BuildComponents()
        {
            mReleaseLockMenuItem =
                MenuBuilder.BuildMenuItem(PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.ButtonReleaseLock));

            mEventExceptionsCatcher.SetClickEvent(mReleaseLockMenuItem, ReleaseLocks_Click);

            mRemoveLockMenuItem =
                MenuBuilder.BuildMenuItem(PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.ButtonDeleteLock));

            mEventExceptionsCatcher.SetClickEvent(mRemoveLockMenuItem, RemoveLocks_Click);

            // Binds the delete gesture to Remove; ProcessKeyEvent matches key presses against the
            // gestures on these items.
            mRemoveLockMenuItem.InputGesture = GetPlasticShortcut.ForDelete();

            List<Control> itemMenuItems = new List<Control>();
            itemMenuItems.Add(mReleaseLockMenuItem);
            itemMenuItems.Add(mRemoveLockMenuItem);

            mMenu = MenuBuilder.BuildMenu(itemMenuItems);
        }

        ContextMenu mMenu;
        MenuItem mReleaseLockMenuItem;
        MenuItem mRemoveLockMenuItem;

        /// <summary>
        /// The same catcher that sets the click handlers in BuildComponents unsets them in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly ILockMenuOperations mLocksViewMenuOperations;
    }
}
