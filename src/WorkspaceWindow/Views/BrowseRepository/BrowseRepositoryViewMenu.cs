/*
 * Builds and drives the context menu for the repository browse tree: Open items, Save revision as,
 * a cloaked-files filter submenu on non-temporary workspaces, Diff with previous, Show history,
 * and external tools. Enabled states are not fixed. UpdateMenuItems runs before every popup and
 * before every shortcut this menu handles. It asks the operations object for the current selection
 * and enables items from the operation flags derived from it. Clicks on this class's own items
 * pass through one EventExceptionsCatcher and are forwarded to
 * IBrowseRepositoryViewMenuOperations. Dispose detaches those handlers and disposes the open and
 * external tools menus.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Config;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExternalTools;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Open;

namespace PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository
{
    internal class BrowseRepositoryViewMenu : IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }

        internal BrowseRepositoryViewMenu(
            WorkspaceInfo wkInfo,
            IBrowseRepositoryViewMenuOperations browseRepositoryViewMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IOpenMenuOperations openMenuOperations,
            IFilesFilterPatternsMenuOperations filterMenuOperations)
        {
            mWkInfo = wkInfo;

            mExternalToolsMenu = new ExternalToolsMenu(
                GlobalConfig.Instance,
                externalToolsMenuOperations);

            mBrowseRepositoryViewMenuOperations = browseRepositoryViewMenuOperations;

            mFilterMenuBuilder = new FilesFilterPatternsMenuBuilder(
                filterMenuOperations);

            // OpenMenu receives the same catcher used for this class's own menu items.
            mOpenMenu = new OpenMenu(openMenuOperations, mEventExceptionsCatcher);

            BuildComponents();
        }

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // States are recomputed just before showing, so they match the selection at the moment
            // the menu opens.
            UpdateMenuItems();

            // A 1×1 placement rectangle at the given point anchors the menu at that position
            // relative to control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Keys that are not shortcuts of this menu return false without touching any item,
            // leaving them to other handlers.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // States are refreshed before the shortcut runs, so the shortcut works against the
            // current selection.
            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        internal void Dispose()
        {
            // Each UnsetClickEvent mirrors a SetClickEvent in BuildComponents for the same item
            // and handler.
            mEventExceptionsCatcher.UnsetClickEvent(
                mSaveRevisionAsMenuItem,
                SaveRevisionAs_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffWithPreviousMenuItem,
                DiffWithPrevious_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mShowHistoryMenuItem,
                ShowHistory_Click);

            mOpenMenu.Dispose();
            mExternalToolsMenu.Dispose();
        }

        void UpdateMenuItems()
        {
            // One selection snapshot feeds all the updates below, so every item reflects the same
            // selection. For example, if the flags contain only DiffWithPrevious, then Save
            // revision as and Show history are disabled.
            SelectedBrowseRepositoryGroupInfo groupInfo =
                mBrowseRepositoryViewMenuOperations.GetSelectedBrowseRepositoryGroupInfo();

            BrowseRepositoryMenuOperations operations =
                BrowseRepositoryMenuUpdater.GetAvailableMenuOperations(groupInfo);

            OpenMenuOperations openMenuOperations =
                GetOpenMenuOperations.ForBrowseRepositoryView(groupInfo);

            mOpenMenu.UpdateMenuItems(openMenuOperations, mExternalToolsMenu);

            mSaveRevisionAsMenuItem.IsEnabled = operations.HasFlag(
                BrowseRepositoryMenuOperations.SaveRevisionAs);

            mDiffWithPreviousMenuItem.IsEnabled = operations.HasFlag(
                BrowseRepositoryMenuOperations.DiffWithPrevious);

            mShowHistoryMenuItem.IsEnabled = operations.HasFlag(
                BrowseRepositoryMenuOperations.ViewHistory);

            // The filter submenu gets its own set of applicable actions from the same selection,
            // separate from the flag checks above.
            var actions = FilterMenuUpdater.GetMenuActions(groupInfo);
            mFilterMenuBuilder.SetApplicableMenuItems(actions);
        }

        void SaveRevisionAs_Click(object sender, EventArgs args)
        {
            mBrowseRepositoryViewMenuOperations.SaveRevisionAs();
        }

        void DiffWithPrevious_Click(object sender, EventArgs args)
        {
            mBrowseRepositoryViewMenuOperations.DiffWithPrevious();
        }

        void ShowHistory_Click(object sender, EventArgs args)
        {
            mBrowseRepositoryViewMenuOperations.ShowHistory();
        }

        void BuildComponents()
        {
            mSaveRevisionAsMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveRevisionAsMenuOption));
            mEventExceptionsCatcher.SetClickEvent(
                mSaveRevisionAsMenuItem,
                SaveRevisionAs_Click);

            mDiffWithPreviousMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffWithPrevious));
            // Diff with previous and Show history carry shortcut gestures; Save revision as has
            // none.
            mDiffWithPreviousMenuItem.InputGesture = GetPlasticShortcut.ForDiff();
            mEventExceptionsCatcher.SetClickEvent(
                mDiffWithPreviousMenuItem,
                DiffWithPrevious_Click);

            mShowHistoryMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowHistoryMenuOption));
            mShowHistoryMenuItem.InputGesture = GetPlasticShortcut.ForHistory();
            mEventExceptionsCatcher.SetClickEvent(
                mShowHistoryMenuItem,
                ShowHistory_Click);

            var items = new List<Control>();
            // The Open section is built without its "open in explorer" entry.
            items.Add(mOpenMenu.BuildComponentsWithoutOpenInExplorerOption());
            items.Add(mSaveRevisionAsMenuItem);
            // On a temporary workspace, both the filter submenu and its separator are left out.
            if(!mWkInfo.IsTemporary)
            {
                items.Add(new Separator());
                items.Add(mFilterMenuBuilder.GetCloakedSubmenuItem());
            }

            items.Add(new Separator());
            items.Add(mDiffWithPreviousMenuItem);
            items.Add(mShowHistoryMenuItem);

            // The separator before the external tools submenu comes from ExternalToolsMenu itself.
            items.Add(mExternalToolsMenu.GetSeparator());
            items.Add(mExternalToolsMenu.GetExternalToolsSubmenuItem());
            mMenu = MenuBuilder.BuildMenu(items);
        }

        /// <summary>
        /// These are assigned in BuildComponents, which the constructor calls, so they cannot be
        /// readonly.
        /// </summary>
        ContextMenu mMenu;
        MenuItem mSaveRevisionAsMenuItem;
        MenuItem mDiffWithPreviousMenuItem;
        MenuItem mShowHistoryMenuItem;

        readonly WorkspaceInfo mWkInfo;

        readonly OpenMenu mOpenMenu;
        readonly IBrowseRepositoryViewMenuOperations mBrowseRepositoryViewMenuOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;
        readonly FilesFilterPatternsMenuBuilder mFilterMenuBuilder;

        /// <summary>
        /// The field initializer runs before the constructor body, so the catcher already exists
        /// when OpenMenu and BuildComponents use it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
