/*
 * Builds the context menu for the attributes view, with create, edit, delete and permissions
 * items, and forwards each click to an IAttributeMenuOperations implementation. Item enablement is
 * recomputed from the current selection count via AttributeMenuUpdater right before the menu opens
 * and right before a keyboard shortcut is processed. Both paths therefore use enablement that
 * matches the selection at that moment. Click handlers go through an exception catcher and stay
 * attached until Dispose is called explicitly.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.DataGrid;
using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Attributes;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes
{
    internal class AttributesViewMenu : IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }

        internal AttributesViewMenu(
            IAttributeMenuOperations attributesMenuOperations)
        {
            mAttributesMenuOperations = attributesMenuOperations;

            BuildComponents();
        }

        /// <summary>
        /// Enablement is refreshed before opening. The 1x1 placement rectangle anchors the menu at
        /// the given point rather than at the whole control.
        /// </summary>
        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            UpdateMenuItems();

            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false without touching the menu when no menu shortcut matches the key, so the
        /// caller can handle the key itself. Otherwise it refreshes enablement before processing
        /// the shortcut, so a shortcut for an item that the current selection disables acts on the
        /// fresh state.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(
                    mMenu,
                    keyEvent))
                return false;

            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(
                mMenu,
                keyEvent);

            return true;
        }

        /// <summary>
        /// This is not an IDisposable implementation, so the owner has to call it explicitly to
        /// detach all four click handlers.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateAttributeMenuItem, Create_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mEditAttributeMenuItem, Edit_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteAttributeMenuItem, Delete_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mPermissionsMenuItem, Permissions_Click);
        }

        /// <summary>
        /// Each item is enabled exactly when its flag is set in the operations that
        /// AttributeMenuUpdater returns for the selection count; the updater alone decides which
        /// counts allow what.
        /// </summary>
        void UpdateMenuItems()
        {
            AttributeMenuOperations availableOperations =
                AttributeMenuUpdater.GetAvailableMenuOperations(
                    mAttributesMenuOperations.GetSelectedAttributesCount());

            mCreateAttributeMenuItem.IsEnabled =
                availableOperations.HasFlag(AttributeMenuOperations.Create);
            mEditAttributeMenuItem.IsEnabled =
                availableOperations.HasFlag(AttributeMenuOperations.Edit);
            mDeleteAttributeMenuItem.IsEnabled =
                availableOperations.HasFlag(AttributeMenuOperations.Delete);
            mPermissionsMenuItem.IsEnabled =
                availableOperations.HasFlag(AttributeMenuOperations.Permissions);
        }

        void Create_Click(object sender, EventArgs e)
        {
            // Each click handler only forwards to the operations object, which reads the selection
            // itself.
            mAttributesMenuOperations.CreateAttribute();
        }

        void Edit_Click(object sender, EventArgs e)
        {
            mAttributesMenuOperations.EditAttribute();
        }

        void Delete_Click(object sender, EventArgs e)
        {
            mAttributesMenuOperations.DeleteAttribute();
        }

        void Permissions_Click(object sender, EventArgs e)
        {
            mAttributesMenuOperations.ViewPermissions();
        }

        void BuildComponents()
        {
            mCreateAttributeMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateAttributeMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mCreateAttributeMenuItem, Create_Click);

            mEditAttributeMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EditAttributeMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mEditAttributeMenuItem, Edit_Click);

            mDeleteAttributeMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DeleteAttributeMenuItem));
            // Only the delete and permissions items get an input gesture here; create and edit
            // have none.
            mDeleteAttributeMenuItem.InputGesture =
                Ui.GetPlasticShortcut.ForDelete();
            mEventExceptionsCatcher.SetClickEvent(
                mDeleteAttributeMenuItem, Delete_Click);

            mPermissionsMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.PermissionsMenuItem));
            mPermissionsMenuItem.InputGesture =
                Ui.GetPlasticShortcut.ForPermissions();
            mEventExceptionsCatcher.SetClickEvent(
                mPermissionsMenuItem, Permissions_Click);

            // Menu order follows this list, and the separator sets permissions apart from the
            // three attribute actions.
            List<Control> entries = new List<Control>();
            entries.Add(mCreateAttributeMenuItem);
            entries.Add(mEditAttributeMenuItem);
            entries.Add(mDeleteAttributeMenuItem);
            entries.Add(new Separator());
            entries.Add(mPermissionsMenuItem);

            // The handlers must already be set on the items at this point, since the built menu is
            // what Popup and the shortcut processing use.
            mMenu = MenuBuilder.BuildMenu(entries);
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        ContextMenu mMenu;
        MenuItem mCreateAttributeMenuItem;
        MenuItem mEditAttributeMenuItem;
        MenuItem mDeleteAttributeMenuItem;
        MenuItem mPermissionsMenuItem;

        readonly IAttributeMenuOperations mAttributesMenuOperations;
    }
}
