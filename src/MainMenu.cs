/*
 * Builds a native menu bar of four submenus whose items either run a MainMenuAction or show a
 * ViewType, and passes both kinds of request to the IMainMenuOperations given to the constructor.
 * Each item is stored in a dictionary keyed by the item itself, so one shared click handler per
 * kind can look up the command from the sender. When a submenu asks to be updated, every item's
 * enabled state is refreshed from the operations, and each click checks that state again before it
 * acts. All handlers go through an EventExceptionsCatcher, and Dispose detaches them again, so it
 * should be called when the menu is dropped.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;

using AppUiFramework.Exceptions;
using PlasticGui;

namespace PlasticAvalonia
{
    /// <summary>
    /// The application's menu bar, shared by its windows: file, edit and action commands that the
    /// current view performs, and the views to show. Before a menu opens, each item asks whether
    /// it can run now.
    /// </summary>
    internal class MainMenu
    {
        /// <summary>
        /// Implemented by the menu's owner; the menu only asks it for enabled state and forwards
        /// clicks to it.
        /// </summary>
        internal interface IMainMenuOperations
        {
            bool IsEnabled(ViewType viewType);
            void ShowView(ViewType viewType);
            bool IsEnabled(MainMenuAction action);
            void PerformAction(MainMenuAction action);
        }

        internal interface IMainMenuActions
        {
            bool CanPerformAction(MainMenuAction action);
            void PerformAction(MainMenuAction action);
        }

        /// <summary>
        /// Set by BuildComponents, which the constructor calls, so it is ready once construction
        /// returns.
        /// </summary>
        internal NativeMenu Menu { get { return mMenu; } }

        internal MainMenu(IMainMenuOperations operations, PlasticFlavor flavor)
        {
            mOperations = operations;

            BuildComponents();
        }

        /// <summary>
        /// Walks the same three collections that the builders filled, so every handler those
        /// builders attached is removed.
        /// </summary>
        internal void Dispose()
        {
            foreach (NativeMenu subMenu in mSubMenus)
                mEventExceptionsCatcher.UnsetUpdateNeededEvent(subMenu, SubMenu_NeedsUpdate);

            foreach (NativeMenuItem item in mActionItems.Keys)
                mEventExceptionsCatcher.UnsetClickEvent(item, ActionItem_Click);

            foreach (NativeMenuItem item in mViewItems.Keys)
                mEventExceptionsCatcher.UnsetClickEvent(item, ViewItem_Click);
        }

        /// <summary>
        /// Shared by all submenus, so opening any one of them re-queries every action item and
        /// every view item, not only its own.
        /// </summary>
        void SubMenu_NeedsUpdate(object sender, EventArgs e)
        {
            foreach (KeyValuePair<NativeMenuItem, MainMenuAction> entry in mActionItems)
                entry.Key.IsEnabled = mOperations.IsEnabled(entry.Value);

            foreach (KeyValuePair<NativeMenuItem, ViewType> entry in mViewItems)
                entry.Key.IsEnabled = mOperations.IsEnabled(entry.Value);
        }

        /// <summary>
        /// The sender is always an item that Action registered, so the lookup finds it; the enabled
        /// check is repeated because state may have changed since the last refresh.
        /// </summary>
        void ActionItem_Click(object sender, EventArgs e)
        {
            MainMenuAction action = mActionItems[(NativeMenuItem)sender];

            if (!mOperations.IsEnabled(action))
                return;

            mOperations.PerformAction(action);
        }

        /// <summary>
        /// Same pattern as ActionItem_Click, for items registered by View.
        /// </summary>
        void ViewItem_Click(object sender, EventArgs e)
        {
            ViewType viewType = mViewItems[(NativeMenuItem)sender];

            if (!mOperations.IsEnabled(viewType))
                return;

            mOperations.ShowView(viewType);
        }

        /// <summary>
        /// Submenus and items appear in the order given here; separators are added as they are and
        /// get no handler, and a null gesture leaves an action without a shortcut.
        /// </summary>
        void BuildComponents()
        {
            mMenu = new NativeMenu();

            AddSubMenu(PlasticLocalization.Name.MainMenuFile,
                Action(PlasticLocalization.Name.MainMenuSave, MainMenuAction.SaveChanges, Ctrl(Key.S)),
                new NativeMenuItemSeparator(),
                Action(PlasticLocalization.Name.MainMenuExit, MainMenuAction.ExitApplication, Ctrl(Key.Q)));

            AddSubMenu(PlasticLocalization.Name.Edit,
                Action(PlasticLocalization.Name.Cut, MainMenuAction.Cut, Ctrl(Key.X)),
                Action(PlasticLocalization.Name.MainMenuPaste, MainMenuAction.Paste, Ctrl(Key.V)));

            AddSubMenu(PlasticLocalization.Name.MainMenuActions,
                Action(PlasticLocalization.Name.CheckinButton, MainMenuAction.Checkin, Ui.GetPlasticShortcut.ForCheckin()),
                Action(PlasticLocalization.Name.MergeButton, MainMenuAction.Merge, Ui.GetPlasticShortcut.ForMerge()),
                Action(PlasticLocalization.Name.MainMenuCreateBranch, MainMenuAction.CreateBranch, null),
                Action(PlasticLocalization.Name.MainMenuCreateLabel, MainMenuAction.CreateLabel, null),
                Action(PlasticLocalization.Name.MainMenuSwitch, MainMenuAction.Switch, Ui.GetPlasticShortcut.ForSwitch()),
                new NativeMenuItemSeparator(),
                Action(PlasticLocalization.Name.MainMenuNewFile, MainMenuAction.NewFile, null),
                Action(PlasticLocalization.Name.NewDirectory, MainMenuAction.NewDirectory, null),
                new NativeMenuItemSeparator(),
                Action(PlasticLocalization.Name.MainMenuRefresh, MainMenuAction.Refresh, Ui.GetPlasticShortcut.ForRefresh()));

            AddSubMenu(PlasticLocalization.Name.MainMenuView,
                View(PlasticLocalization.Name.MainMenuItems, ViewType.ItemsView),
                View(PlasticLocalization.Name.PendingChanges, ViewType.PendingChangesView),
                View(PlasticLocalization.Name.BranchExplorerMenuItem, ViewType.BranchExplorerView),
                View(PlasticLocalization.Name.MainMenuChangesets, ViewType.ChangesetsView),
                View(PlasticLocalization.Name.BranchesLabel, ViewType.BranchesView),
                View(PlasticLocalization.Name.MainMenuLabels, ViewType.LabelsView),
                View(PlasticLocalization.Name.AttributesView, ViewType.AttributesView),
                View(PlasticLocalization.Name.MainMenuCodeReviews, ViewType.CodeReviewsView),
                View(PlasticLocalization.Name.MainMenuSync, ViewType.SyncReplicationView),
                new NativeMenuItemSeparator(),
                View(PlasticLocalization.Name.ViewWorkspacesToolbarMenuEntry, ViewType.Workspaces),
                View(PlasticLocalization.Name.ViewRepositoriesToolbarMenuEntry, ViewType.Repositories));
        }

        /// <summary>
        /// The update handler is attached and the submenu recorded before the header goes into the
        /// bar, so Dispose can find it later.
        /// </summary>
        void AddSubMenu(PlasticLocalization.Name header, params NativeMenuItemBase[] items)
        {
            NativeMenu subMenu = new NativeMenu();

            foreach (NativeMenuItemBase item in items)
                subMenu.Add(item);

            mEventExceptionsCatcher.SetUpdateNeededEvent(subMenu, SubMenu_NeedsUpdate);
            mSubMenus.Add(subMenu);

            NativeMenuItem headerItem = new NativeMenuItem(PlasticLocalization.GetString(header));
            headerItem.Menu = subMenu;
            mMenu.Add(headerItem);
        }

        /// <summary>
        /// Each call creates a new item, so Dictionary.Add never meets a duplicate key.
        /// </summary>
        NativeMenuItem Action(PlasticLocalization.Name text, MainMenuAction action, KeyGesture gesture)
        {
            NativeMenuItem result = new NativeMenuItem(PlasticLocalization.GetString(text));
            result.Gesture = gesture;
            mEventExceptionsCatcher.SetClickEvent(result, ActionItem_Click);
            mActionItems.Add(result, action);
            return result;
        }

        NativeMenuItem View(PlasticLocalization.Name text, ViewType viewType)
        {
            NativeMenuItem result = new NativeMenuItem(PlasticLocalization.GetString(text));
            mEventExceptionsCatcher.SetClickEvent(result, ViewItem_Click);
            mViewItems.Add(result, viewType);
            return result;
        }

        /// <summary>
        /// A fixed Control modifier, unlike the shortcuts that come from Ui.GetPlasticShortcut;
        /// Ctrl(Key.S) gives Control+S.
        /// </summary>
        static KeyGesture Ctrl(Key key)
        {
            return new KeyGesture(key, KeyModifiers.Control);
        }

        NativeMenu mMenu;

        readonly IMainMenuOperations mOperations;
        /// <summary>
        /// These collections let Dispose undo every subscription, and the two dictionaries also map
        /// a clicked item back to its command.
        /// </summary>
        readonly List<NativeMenu> mSubMenus = new List<NativeMenu>();
        readonly Dictionary<NativeMenuItem, MainMenuAction> mActionItems =
            new Dictionary<NativeMenuItem, MainMenuAction>();
        readonly Dictionary<NativeMenuItem, ViewType> mViewItems =
            new Dictionary<NativeMenuItem, ViewType>();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
