/*
 * Builds the right-click and shortcut menu for the merge-requests view, with Open, Switch to
 * branch and Delete. Before each popup or shortcut, the items are enabled according to the current
 * selection count and the selected review's target type, as computed by `CodeReviewMenuUpdater`.
 * Clicks are forwarded to the `ICodeReviewMenuOperations` passed in. Click handlers are attached
 * through `EventExceptionsCatcher` and detached in `Dispose`.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;

using AppUiFramework.DataGrid;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using CommonMenuOperations = PlasticGui.WorkspaceWindow.QueryViews.MergeRequests.CodeReviewMenuOperations;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests
{
    internal class MergeRequestsViewMenu : ProcessDataGridEvent.IPlasticContextMenu
    {
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal MergeRequestsViewMenu(ICodeReviewMenuOperations codeReviewMenuOperations)
        {
            mCodeReviewMenuOperations = codeReviewMenuOperations;
            BuildComponents();
        }

        void ProcessDataGridEvent.IPlasticContextMenu.Popup(Control control, Point position)
        {
            UpdateMenuItems();

            // A 1 by 1 placement rectangle at `position` anchors the menu at the point that was
            // clicked, relative to `control`.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        internal bool ProcessKeyEvent(Avalonia.Input.KeyEventArgs keyEvent)
        {
            // Returns false when the key matches no menu shortcut, so the caller can handle the
            // key itself.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(
                    mMenu, keyEvent))
                return false;

            // Enabled states are refreshed before the shortcut is dispatched, just as in `Popup`,
            // so the check uses the current selection.
            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        internal void Dispose()
        {
            // Detaches the three click handlers registered in `BuildComponents`.
            mEventExceptionsCatcher.UnsetClickEvent(mOpenMenuItem, Open_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSwitchToBranchMenuItem, SwitchToBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteMenuItem, Delete_Click);
        }

        void UpdateMenuItems()
        {
            // The null-conditional operator passes a null target type when no review is selected,
            // together with the selection count. The returned flags enum says which operations
            // apply.
            CommonMenuOperations availableMenuOperations =
                CodeReviewMenuUpdater.GetAvailableMenuOperations(
                    mCodeReviewMenuOperations.GetSelectedCount(),
                    mCodeReviewMenuOperations.GetSelectedReview()?.TargetType);

            mOpenMenuItem.IsEnabled =
                availableMenuOperations.HasFlag(CommonMenuOperations.Open);

            mSwitchToBranchMenuItem.IsEnabled = availableMenuOperations.HasFlag(CommonMenuOperations.Switch);
            mDeleteMenuItem.IsEnabled = availableMenuOperations.HasFlag(CommonMenuOperations.Delete);
        }

        private void Open_Click(object sender, EventArgs e)
        {
            mCodeReviewMenuOperations.Open();
        }

        private void Delete_Click(object sender, EventArgs e)
        {
            mCodeReviewMenuOperations.Delete();
        }

        private void SwitchToBranch_Click(object sender, EventArgs e)
        {
            mCodeReviewMenuOperations.SwitchToBranch();
        }

        private void BuildComponents()
        {
            mOpenMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Open));
            mEventExceptionsCatcher.SetClickEvent(mOpenMenuItem, Open_Click);
            // Each item shows its shortcut from `GetPlasticShortcut` as the input gesture, and
            // `ProcessKeyEvent` matches key events against this menu.
            mOpenMenuItem.InputGesture = GetPlasticShortcut.ForOpen();

            mSwitchToBranchMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.SwitchToBranch));
            mEventExceptionsCatcher.SetClickEvent(mSwitchToBranchMenuItem, SwitchToBranch_Click);
            mSwitchToBranchMenuItem.InputGesture = GetPlasticShortcut.ForSwitch();

            mDeleteMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Delete));
            mEventExceptionsCatcher.SetClickEvent(mDeleteMenuItem, Delete_Click);
            mDeleteMenuItem.InputGesture = GetPlasticShortcut.ForDelete();

            List<Control> menuItems = new List<Control>();
            menuItems.Add(mOpenMenuItem);
            menuItems.Add(mSwitchToBranchMenuItem);
            // A separator sets Delete apart from Open and Switch to branch.
            menuItems.Add(new Separator());
            menuItems.Add(mDeleteMenuItem);

            mMenu = MenuBuilder.BuildMenu(menuItems);
        }

        private ContextMenu mMenu;
        private MenuItem mOpenMenuItem;
        private MenuItem mSwitchToBranchMenuItem;
        private MenuItem mDeleteMenuItem;

        private readonly ICodeReviewMenuOperations mCodeReviewMenuOperations;
    }
}
