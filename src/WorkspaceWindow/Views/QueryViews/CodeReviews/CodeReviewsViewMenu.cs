/*
 * Builds the Open and Delete context menu for the code reviews table and forwards clicks to the
 * ICodeReviewMenuOperations it is given. Item enabling is recomputed from the current selection
 * count each time the menu pops up or a shortcut is processed, so it never reflects an old
 * selection. Dispose removes the click handlers added in BuildComponents.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;

using AppUiFramework.DataGrid;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.CodeReviews;
using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.CodeReviews
{
    internal class CodeReviewsViewMenu : ProcessDataGridEvent.IPlasticContextMenu
    {
        internal CodeReviewsViewMenu(ICodeReviewMenuOperations codeReviewMenuOperations)
        {
            mCodeReviewMenuOperations = codeReviewMenuOperations;
            BuildComponents();
        }

        /// <summary>
        /// A 1×1 placement rectangle at the requested point makes the menu open at that spot; items
        /// are updated first so their state matches the selection.
        /// </summary>
        void ProcessDataGridEvent.IPlasticContextMenu.Popup(Control control, Point position)
        {
            UpdateMenuItems();
            mMenu.PlacementRect = new Rect(
                position,
                new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false when no menu shortcut matches, letting the caller leave the key unhandled;
        /// otherwise items are refreshed before the shortcut is dispatched.
        /// </summary>
        internal bool ProcessKeyEvent(Avalonia.Input.KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(
                mMenu, keyEvent);

            return true;
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                    mOpenMenuItem,
                    Open_Click,
                    mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mDeleteMenuItem,
                Delete_Click,
                mEventsTranslator);
        }

        /// <summary>
        /// The allowed operations come as flags derived from the selected row count, and each item
        /// is enabled only when its flag is set.
        /// </summary>
        void UpdateMenuItems()
        {
            CodeReviewMenuOperations operations = CodeReviewMenuUpdater.
                GetAvailableMenuOperations(mCodeReviewMenuOperations.GetSelectedCount());

            mOpenMenuItem.IsEnabled = operations.HasFlag(CodeReviewMenuOperations.Open);
            mDeleteMenuItem.IsEnabled = operations.HasFlag(CodeReviewMenuOperations.Delete);
        }

        void Open_Click(object sender, EventArgs e)
        {
            mCodeReviewMenuOperations.Open();
        }

        void Delete_Click(object sender, EventArgs e)
        {
            mCodeReviewMenuOperations.Delete();
        }

        /// <summary>
        /// Each item's InputGesture shows its shortcut and lets ProcessKeyEvent match keys against
        /// the menu.
        /// </summary>
        void BuildComponents()
        {
            mOpenMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CommandOpen));

            EventExceptionsCatcher.SetClickEvent(
                    mOpenMenuItem,
                    Open_Click,
                    mEventsTranslator);

            mOpenMenuItem.InputGesture = GetPlasticShortcut.ForOpen();

            mDeleteMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));

            EventExceptionsCatcher.SetClickEvent(
                mDeleteMenuItem,
                Delete_Click,
                mEventsTranslator);

            mDeleteMenuItem.InputGesture = GetPlasticShortcut.ForDelete();

            List<Control> items = new List<Control>();

            items.Add(mOpenMenuItem);
            items.Add(mDeleteMenuItem);

            mMenu = MenuBuilder.BuildMenu(items);
        }

        ContextMenu mMenu;
        MenuItem mOpenMenuItem;
        MenuItem mDeleteMenuItem;

        readonly ICodeReviewMenuOperations mCodeReviewMenuOperations;
         readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
