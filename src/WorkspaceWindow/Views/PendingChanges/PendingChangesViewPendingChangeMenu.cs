/*
 * Builds and maintains the right-click menu for rows in the pending changes list, and routes its
 * clicks to IPendingChangesMenuOperations. The constructor creates the open, external tools and
 * filter helpers first, then BuildComponents creates the items, registers their click handlers
 * through one shared EventExceptionsCatcher and assembles the ContextMenu. Before the menu pops
 * up, and before a matching key shortcut runs, UpdateMenuItems reads the current selection and
 * sets each item's enabled or visible state from the returned operation flags. Dispose releases
 * the helpers and unregisters the click handlers that BuildComponents and its submenu builders
 * registered.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExternalTools;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// Implements IPlasticContextMenu explicitly, so Popup can only be reached through that
    /// interface. The Menu and PlasticMenu properties give callers the Avalonia control and that
    /// interface view of this object.
    /// </summary>
    internal class PendingChangesViewPendingChangeMenu : IPlasticContextMenu
    {
        internal Avalonia.Controls.ContextMenu Menu { get { return mMenu; } }
        /// <summary>
        /// Returns this object typed as the interface, which is the only way to call the explicitly
        /// implemented Popup.
        /// </summary>
        internal IPlasticContextMenu PlasticMenu { get { return this; } }

        internal PendingChangesViewPendingChangeMenu(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            IPendingChangesMenuOperations pendingChangesViewOperations,
            IChangelistMenuOperations changelistMenuOperations,
            IFilesFilterPatternsMenuOperations filterMenuOperations,
            PlasticGui.WorkspaceWindow.ExternalTools.IExternalToolsMenuOperations externalToolsMenuOperations,
            PlasticGui.WorkspaceWindow.Open.IOpenMenuOperations openMenuOperations
            )
        {
            mPendingChangesViewOperations = pendingChangesViewOperations;
            mChangelistMenuOperations = changelistMenuOperations;
            // The filter builder supplies the Filters submenu's children later in
            // BuildFilterSubMenu, so it has to exist before BuildComponents runs.
            mFilterMenuBuilder = new FilesFilterPatternsMenuBuilder(filterMenuOperations);

            mExternalToolsMenu = new ExternalToolsMenu(
                Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                externalToolsMenuOperations);

            // Shares this menu's exception catcher. The field initializer has already created it,
            // so it is not null at this point.
            mOpenMenu = new OpenMenu(openMenuOperations, mEventExceptionsCatcher);

            // Must run last, because it calls into mOpenMenu, mFilterMenuBuilder and
            // mChangelistMenuOperations, which are assigned above.
            BuildComponents(wkInfo);
        }

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Refreshes enabled and visible states from the selection as it is now, so the menu
            // never shows the state from an earlier popup.
            UpdateMenuItems();

            // A 1x1 placement rectangle at the pointer anchors the menu at that exact point.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Returns false without refreshing anything when no menu item's gesture matches the
            // key, leaving the key for the caller to handle.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Refreshes first so the shortcut is checked against the enabled state for the current
            // selection, not a stale one.
            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        internal void Dispose()
        {
            mOpenMenu.Dispose();
            mFilterMenuBuilder.Dispose();
            mExternalToolsMenu.Dispose();

            // Unregisters the handlers that BuildComponents and BuildDiffAnnotateHistorySubmenu
            // registered through the same catcher.
            mEventExceptionsCatcher.UnsetClickEvent(mCheckoutMenuItem, Checkout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUndoChangesMenuItem, UndoChanges_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteMenuItem, Delete_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopyFilePathMenuItem, CopyFilePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSearchMatchesMenuItem, SearchMatches_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffWorkspaceContentMenuItem, DiffWorkspaceContent_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAnnotateMenuItem, Annotate_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mHistoryMenuItem, History_Click);
        }

        private void UpdateMenuItems()
        {
            // This one selection snapshot drives the pending change flags, the open menu, the
            // filter actions and the changelist submenu's contents.
            SelectedChangesGroupInfo selectedChangesGroupInfo =
                mPendingChangesViewOperations.GetSelectedChangesGroupInfo();

            PendingChangesMenuOperations menuOperations =
                PendingChangesMenuUpdater.GetAvailableMenuOperations(selectedChangesGroupInfo);

            PlasticGui.WorkspaceWindow.Open.OpenMenuOperations openMenuOperations =
                PlasticGui.WorkspaceWindow.Open.GetOpenMenuOperations.ForPendingChangesView(selectedChangesGroupInfo);

            mOpenMenu.UpdateMenuItems(openMenuOperations, mExternalToolsMenu);

            // Both copy items depend on the same CopyFilePath flag, so they are always enabled or
            // disabled together.
            mCopyFilePathMenuItem.IsEnabled = menuOperations.HasFlag(PendingChangesMenuOperations.CopyFilePath);
            mCopyRelativeFilePathMenuItem.IsEnabled = menuOperations.HasFlag(PendingChangesMenuOperations.CopyFilePath);

            mCheckoutMenuItem.IsEnabled = menuOperations.HasFlag(PendingChangesMenuOperations.Checkout);
            mUndoChangesMenuItem.IsEnabled = menuOperations.HasFlag(PendingChangesMenuOperations.Undo);
            mDeleteMenuItem.IsEnabled = menuOperations.HasFlag(PendingChangesMenuOperations.Delete);

            // The configuration is read on every refresh, so turning changelists on or off takes
            // effect the next time the menu opens.
            if (PlasticGuiConfig.Get().Configuration.CommitUseChangeLists)
            {
                // The changelist flags come from the changelist operations' own selection queries,
                // while the submenu contents below come from the pending changes selection.
                ChangelistMenuOperations changelistMenuOperations =
                    ChangelistMenuUpdater.GetAvailableMenuOperations(
                        mChangelistMenuOperations.GetSelectedChangesGroupInfo(),
                        mChangelistMenuOperations.GetSelectedChangelistInfos());

                mMoveToChangelistMenuItem.IsVisible = true;
                // The separator is shown and hidden together with the item, so no orphan separator
                // is left when changelists are off.
                mMoveToChangeListMenuSeparator.IsVisible = true;

                mMoveToChangelistMenuItem.IsEnabled =
                    changelistMenuOperations.HasFlag(ChangelistMenuOperations.ShowAndSubmenu);

                // The submenu's children are filled here and not in BuildMoveToChangelistSubmenu,
                // which creates the item without any children.
                mMoveToChangelistMenu.UpdateMenuItems(
                    mMoveToChangelistMenuItem,
                    selectedChangesGroupInfo.SelectedChanges,
                    selectedChangesGroupInfo.ChangelistsWithSelectedChanges);
            }
            else
            {
                // When changelists are off, both controls are only hidden, and the submenu
                // contents are not refreshed.
                mMoveToChangelistMenuItem.IsVisible = false;
                mMoveToChangeListMenuSeparator.IsVisible = false;
            }
            mSearchMatchesMenuItem.IsEnabled = menuOperations.HasFlag(PendingChangesMenuOperations.SearchForMatches);

            FilterMenuActions filterMenuActions = FilterMenuUpdater.GetMenuActions(selectedChangesGroupInfo);

            mFilterMenuBuilder.SetApplicableMenuItems(filterMenuActions);
            // The Filters parent is enabled when at least one filter action applies to the
            // selection.
            mFilterMenuItem.IsEnabled = filterMenuActions != FilterMenuActions.None;

            mDiffWorkspaceContentMenuItem.IsEnabled =
                menuOperations.HasFlag(PendingChangesMenuOperations.DiffWorkspaceContent);

            mAnnotateMenuItem.IsEnabled =
                menuOperations.HasFlag(PendingChangesMenuOperations.Annotate);

            mHistoryMenuItem.IsEnabled =
                menuOperations.HasFlag(PendingChangesMenuOperations.History);

            // Must run after the three assignments above. The parent is enabled when any child is,
            // so if only History is allowed, the submenu opens with Diff and Annotate disabled.
            mDiffAnnotateHistoryMenuItem.IsEnabled =
                mDiffWorkspaceContentMenuItem.IsEnabled ||
                mAnnotateMenuItem.IsEnabled ||
                mHistoryMenuItem.IsEnabled;
        }

        private void CopyFilePath_Click(object sender, EventArgs args)
        {
            // Passes false for the full path. The relative path handler below passes true.
            mPendingChangesViewOperations.CopyFilePath(false);
        }

        private void CopyRelativeFilePath_Click(object sender, EventArgs args)
        {
            mPendingChangesViewOperations.CopyFilePath(true);
        }

        private void Checkout_Click(object sender, EventArgs args)
        {
            // The Checkout item runs ApplyLocalChanges.
            mPendingChangesViewOperations.ApplyLocalChanges();
        }

        private void Delete_Click(object sender, EventArgs args)
        {
            mPendingChangesViewOperations.Delete();
        }

        void UndoChanges_Click(object sender, EventArgs e)
        {
            mPendingChangesViewOperations.UndoChanges();
        }

        private void SearchMatches_Click(object sender, EventArgs args)
        {
            mPendingChangesViewOperations.SearchMatches();
        }

        private void DiffWorkspaceContent_Click(object sender, EventArgs args)
        {
            mPendingChangesViewOperations.Diff();
        }

        private void Annotate_Click(object sender, EventArgs args)
        {
            mPendingChangesViewOperations.Annotate();
        }

        private void History_Click(object sender, EventArgs args)
        {
            mPendingChangesViewOperations.History();
        }

        /// <summary>
        /// Creates the top-level items and their shortcuts, then adds the groups in display order:
        /// open, the item actions, the copy paths, the changelist submenu, search, filters, and
        /// diff/annotate/history. Separators go between the groups.
        /// </summary>
        private void BuildComponents(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            mCheckoutMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.MenuCheckout));
            mCheckoutMenuItem.InputGesture = GetPlasticShortcut.ForCheckout();
            mEventExceptionsCatcher.SetClickEvent(mCheckoutMenuItem, Checkout_Click);

            mUndoChangesMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.MenuUndo));
            mEventExceptionsCatcher.SetClickEvent(mUndoChangesMenuItem, UndoChanges_Click);

            mDeleteMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.MenuDelete));
            mEventExceptionsCatcher.SetClickEvent(mDeleteMenuItem, Delete_Click);
            mDeleteMenuItem.InputGesture = GetPlasticShortcut.ForDelete();

            mCopyFilePathMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.CopyFilePath));
            mEventExceptionsCatcher.SetClickEvent(mCopyFilePathMenuItem, CopyFilePath_Click);

            mCopyRelativeFilePathMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.CopyRelativeFilePath));
            mEventExceptionsCatcher.SetClickEvent(mCopyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);

            mSearchMatchesMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.SearchMatchesLabel));
            mEventExceptionsCatcher.SetClickEvent(mSearchMatchesMenuItem, SearchMatches_Click);

            var items = new List<Control>();
            items.Add(mOpenMenu.BuildComponents());

            items.Add(new Separator());
            items.Add(mCheckoutMenuItem);
            items.Add(mUndoChangesMenuItem);
            items.Add(mDeleteMenuItem);

            items.Add(new Separator());
            items.Add(mCopyFilePathMenuItem);
            items.Add(mCopyRelativeFilePathMenuItem );

            // Uses the field separator instead of a new one, so UpdateMenuItems can hide it
            // together with the changelist item.
            items.Add(mMoveToChangeListMenuSeparator);
            items.Add(BuildMoveToChangelistSubmenu(wkInfo));

            items.Add(new Separator());
            items.Add(mSearchMatchesMenuItem);

            items.Add(new Separator());
            items.Add(BuildFilterSubMenu());
            items.Add(new Separator());
            items.Add(BuildDiffAnnotateHistorySubmenu());

            // mMenu is assigned only here, so Popup and ProcessKeyEvent depend on the constructor
            // having reached this point.
            mMenu = MenuBuilder.BuildMenu(items);
        }

        private MenuItem BuildFilterSubMenu()
        {
            mFilterMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.FiltersMenuLabel));
            // The three filter items are always present. SetApplicableMenuItems later decides
            // which of them apply to the selection.
            mFilterMenuItem.ItemsSource = new List<MenuItem>()
            {
                mFilterMenuBuilder.GetHiddenChangesSubmenuItem(),
                mFilterMenuBuilder.GetIgnoredSubmenuItem(),
                mFilterMenuBuilder.GetCloakedSubmenuItem(),
            };
            return mFilterMenuItem;
        }

        private MenuItem BuildDiffAnnotateHistorySubmenu()
        {
            mDiffWorkspaceContentMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.DiffWorkspaceContent));
            mEventExceptionsCatcher.SetClickEvent(mDiffWorkspaceContentMenuItem, DiffWorkspaceContent_Click);
            mDiffWorkspaceContentMenuItem.InputGesture = GetPlasticShortcut.ForDiff();

            mAnnotateMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.Annotate));
            mEventExceptionsCatcher.SetClickEvent(mAnnotateMenuItem, Annotate_Click);
            mAnnotateMenuItem.InputGesture = GetPlasticShortcut.ForAnnotate();

            mHistoryMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.History));
            mEventExceptionsCatcher.SetClickEvent(mHistoryMenuItem, History_Click);
            mHistoryMenuItem.InputGesture = GetPlasticShortcut.ForHistory();

            mDiffAnnotateHistoryMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffAnnotateHistorySubmenu));

            // The child fields are kept so UpdateMenuItems can enable each child and derive the
            // parent's state from them.
            mDiffAnnotateHistoryMenuItem.ItemsSource = new List<MenuItem>()
            {
                mDiffWorkspaceContentMenuItem,
                mAnnotateMenuItem,
                mHistoryMenuItem
            };

            return mDiffAnnotateHistoryMenuItem;
        }

        MenuItem BuildMoveToChangelistSubmenu(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            // Creates the helper that UpdateMenuItems later asks to fill this item's submenu.
            mMoveToChangelistMenu = new MoveToChangelistMenu(wkInfo, mChangelistMenuOperations);

            mMoveToChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MoveToChangelistMenu));

            return mMoveToChangelistMenuItem;
        }

        Avalonia.Controls.ContextMenu mMenu;
        Avalonia.Controls.MenuItem mCheckoutMenuItem;
        Avalonia.Controls.MenuItem mUndoChangesMenuItem;
        Avalonia.Controls.MenuItem mDeleteMenuItem;

        Avalonia.Controls.MenuItem mCopyFilePathMenuItem;
        Avalonia.Controls.MenuItem mCopyRelativeFilePathMenuItem;
        Avalonia.Controls.MenuItem mSearchMatchesMenuItem;

        Avalonia.Controls.MenuItem mMoveToChangelistMenuItem;
        /// <summary>
        /// Created at field initialization, so it already exists when BuildComponents adds it and
        /// UpdateMenuItems toggles it.
        /// </summary>
        readonly Avalonia.Controls.Separator mMoveToChangeListMenuSeparator = new Avalonia.Controls.Separator();

        MoveToChangelistMenu mMoveToChangelistMenu;

        Avalonia.Controls.MenuItem mFilterMenuItem;
        Avalonia.Controls.MenuItem mDiffAnnotateHistoryMenuItem;

        Avalonia.Controls.MenuItem mDiffWorkspaceContentMenuItem;
        Avalonia.Controls.MenuItem mAnnotateMenuItem;
        Avalonia.Controls.MenuItem mHistoryMenuItem;

        readonly OpenMenu mOpenMenu;
        readonly FilesFilterPatternsMenuBuilder mFilterMenuBuilder;

        readonly IPendingChangesMenuOperations mPendingChangesViewOperations;
        readonly IChangelistMenuOperations mChangelistMenuOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;
        /// <summary>
        /// Created at field initialization, so it is ready before the constructor hands it to
        /// OpenMenu and before BuildComponents registers handlers through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
   }
}
