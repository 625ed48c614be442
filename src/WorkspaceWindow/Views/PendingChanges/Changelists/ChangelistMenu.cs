/*
 * Builds and drives the context menu for changelists in the pending changes view, and forwards
 * each chosen item to an IChangelistMenuOperations implementation. The menu items are created
 * once, in the constructor. Before the menu pops up or a shortcut is dispatched, the enabled state
 * of every item is recomputed from the current selection through ChangelistMenuUpdater. Click
 * handlers are attached through an EventExceptionsCatcher and are detached again by Dispose.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists
{
    internal class ChangelistMenu : IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }
        /// <summary>
        /// Returns this same instance typed as IPlasticContextMenu, because Popup is implemented
        /// explicitly and can't be reached through a ChangelistMenu reference.
        /// </summary>
        internal IPlasticContextMenu PlasticMenu { get { return this; } }

        internal ChangelistMenu(
            IChangelistMenuOperations changelistMenuOperations,
            PlasticFlavor plasticFlavor)
        {
            mChangelistMenuOperations = changelistMenuOperations;

            BuildComponents(plasticFlavor);
        }

        void IPlasticContextMenu.Popup(Control control, Avalonia.Point position)
        {
             // Refreshes the enabled states just before showing the menu, since the selection may
             // have changed since the last popup.
             UpdateMenuItems();

            // Otherwise, the popup opens at a random location
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Returns false when no item's shortcut matches the key, which leaves the key for the
            // caller to handle. Item states are refreshed only when a shortcut is actually going
            // to be dispatched.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        internal void Dispose()
        {
            // Detaches the same six handlers attached in BuildComponents. This includes the shelve
            // handler, which is attached even when the shelve item is left out of the menu.
            mEventExceptionsCatcher.UnsetClickEvent(mCheckinChangelistMenuItem,
                CheckinChangelistMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mShelveChangelistMenuItem,
                ShelveChangelistMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUndoChangesMenuItem,
                UndoChangesMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateNewChangelistMenuItem,
                CreateNewChangelistMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mEditMenuItem,
                EditMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteChangelistMenuItem,
                DeleteChangelistMenuItem_Click);
        }

        void UpdateMenuItems()
        {
            // Asks the shared updater which operations fit the selected changes group and the
            // selected changelists; the answer comes back as a single flags value.
            ChangelistMenuOperations operations =
                ChangelistMenuUpdater.GetAvailableMenuOperations(
                    mChangelistMenuOperations.GetSelectedChangesGroupInfo(),
                    mChangelistMenuOperations.GetSelectedChangelistInfos());

            // Each item is enabled only when its flag is set. For example, if operations is
            // Checkin | Undo, the checkin and undo items are enabled and the other four are
            // disabled.
            mCheckinChangelistMenuItem.IsEnabled = (operations & ChangelistMenuOperations.Checkin) ==
                ChangelistMenuOperations.Checkin;
            mShelveChangelistMenuItem.IsEnabled = (operations & ChangelistMenuOperations.Shelve) ==
                ChangelistMenuOperations.Shelve;
            mUndoChangesMenuItem.IsEnabled = (operations & ChangelistMenuOperations.Undo) ==
                ChangelistMenuOperations.Undo;
            mCreateNewChangelistMenuItem.IsEnabled = (operations & ChangelistMenuOperations.CreateNew) ==
                ChangelistMenuOperations.CreateNew;
            mEditMenuItem.IsEnabled = (operations & ChangelistMenuOperations.Edit) ==
                ChangelistMenuOperations.Edit;
            mDeleteChangelistMenuItem.IsEnabled = (operations & ChangelistMenuOperations.Delete) ==
                ChangelistMenuOperations.Delete;
        }

        /// <summary>
        /// These handlers pass no arguments, so the operations object acts on its own view of the
        /// current selection.
        /// </summary>
        void CheckinChangelistMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Checkin();
        }

        void ShelveChangelistMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Shelve();
        }

        void UndoChangesMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Undo();
        }

        void CreateNewChangelistMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.CreateNew();
        }

        void EditMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Edit();
        }

        void DeleteChangelistMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Delete();
        }

        void BuildComponents(PlasticFlavor plasticFlavor)
        {
            mCheckinChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CheckinWithPendingChanges));
            mEventExceptionsCatcher.SetClickEvent(mCheckinChangelistMenuItem,
                CheckinChangelistMenuItem_Click);

            mShelveChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveChangelist));
            mEventExceptionsCatcher.SetClickEvent(mShelveChangelistMenuItem,
                ShelveChangelistMenuItem_Click);

            mUndoChangesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoChanges));
            mEventExceptionsCatcher.SetClickEvent(mUndoChangesMenuItem,
                UndoChangesMenuItem_Click);

            mCreateNewChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateNewChangelist));
            mEventExceptionsCatcher.SetClickEvent(mCreateNewChangelistMenuItem,
                CreateNewChangelistMenuItem_Click);

            mEditMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.EditChangelist));
            mEventExceptionsCatcher.SetClickEvent(mEditMenuItem,
                EditMenuItem_Click);
            // Shows the rename shortcut gesture on the Edit item, just as the delete shortcut
            // gesture is shown on the Delete item below.
            mEditMenuItem.InputGesture = GetPlasticShortcut.ForRename();

            mDeleteChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteChangelist));
            mEventExceptionsCatcher.SetClickEvent(mDeleteChangelistMenuItem,
                DeleteChangelistMenuItem_Click);
            mDeleteChangelistMenuItem.InputGesture = GetPlasticShortcut.ForDelete();

            List<Control> items = new List<Control>();

            items.Add(mCheckinChangelistMenuItem);

            // The shelve item is added only for the Cloud flavor. For other flavors it still
            // exists and is updated, but it is never displayed.
            if (plasticFlavor == PlasticFlavor.Cloud)
                items.Add(mShelveChangelistMenuItem);

            // Separators split the menu into three groups: checkin and shelve, undo, and
            // changelist management.
            items.Add(new Separator());
            items.Add(mUndoChangesMenuItem);
            items.Add(new Separator());
            items.Add(mCreateNewChangelistMenuItem);
            items.Add(mEditMenuItem);
            items.Add(mDeleteChangelistMenuItem);

            mMenu = MenuBuilder.BuildMenu(items);
        }

        /// <summary>
        /// Built once in BuildComponents and reused for every popup and shortcut check.
        /// </summary>
        ContextMenu mMenu;
        MenuItem mCheckinChangelistMenuItem;
        MenuItem mShelveChangelistMenuItem;
        MenuItem mUndoChangesMenuItem;
        MenuItem mCreateNewChangelistMenuItem;
        MenuItem mEditMenuItem;
        MenuItem mDeleteChangelistMenuItem;

        readonly IChangelistMenuOperations mChangelistMenuOperations;

        /// <summary>
        /// Created by a field initializer, so it already exists when the constructor calls
        /// BuildComponents.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
