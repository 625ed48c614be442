/*
 * Maintains an external-tools submenu built from the external tools configured for the current
 * workspace and target, and launches the matching tool when one of its entries is clicked.
 * UpdateMenuItemsInMenu removes the previous entries and reloads the tool list. It then builds one
 * MenuItem per tool, records each item-to-tool pair in a dictionary and appends the items to the
 * given submenu. The separator and submenu are shown and enabled only when at least one tool
 * exists. Click handlers are attached and detached through an EventExceptionsCatcher, and Dispose
 * removes every entry.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using Codice.Client.BaseCommands.Config;
using PlasticGui;
using PlasticGui.WorkspaceWindow.ExternalTools;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExternalTools
{
    internal class ExternalToolsMenu
    {
        internal ExternalToolsMenu(
            IGlobalConfig globalConfig, 
            IExternalToolsMenuOperations operations)
        {
            mGlobalConfig = globalConfig;
            mOperations = operations;

            BuildComponents();
        }

        internal void Dispose()
        {
            Clear();
        }

        public Separator GetSeparator()
        {
            return mSeparator;
        }

        /// <summary>
        /// The submenu is created lazily, starting hidden and disabled. Until it exists,
        /// EnableItems and DisableItems only toggle the separator.
        /// </summary>
        internal MenuItem GetExternalToolsSubmenuItem()
        {
            if (mMenuItem == null)
            {
                mMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MenuExternalTools));
                mMenuItem.IsVisible = false;
                mMenuItem.IsEnabled = false;
            }
            return mMenuItem;
        }

        internal void UpdateMenuItems()
        {
            UpdateMenuItemsInMenu(GetExternalToolsSubmenuItem());
        }

        internal void UpdateMenuItemsInMenu(MenuItem subMenuItem)
        {
            // Clearing first detaches the old entries and empties the dictionary, so
            // BuildMenuItems returns only the items built in this call.
            Clear();

            List<ExternalTool> tools =
                LoadExternalTools.GetAllConfiguredExternalTools(
                    mGlobalConfig,
                    mOperations.GetWorkspaceInfo(),
                    mOperations.GetExternalToolTarget(),
                    false);

            // With no tools configured, the old entries are already gone and the separator and
            // submenu are hidden.
            if (tools.Count == 0)
            {
                DisableItems();
                return;
            }

            AddExternalToolItems(subMenuItem.Items,
                BuildMenuItems(tools));

            EnableItems();
        }

        void ExternalToolMenuItem_Click(object sender, EventArgs args)
        {
            if (!(sender is MenuItem))
                return;

            MenuItem clickedMenuItem = (MenuItem)sender;

            // Clicks on items that are not in the dictionary, such as entries already cleared, are
            // ignored.
            if (!mExternalToolActions.TryGetValue(
                    clickedMenuItem, out ExternalTool tool))
                return;

            mOperations.LaunchExternalTool(tool);
        }

        void Clear()
        {
            if (mExternalToolActions.Count == 0)
                return;

            // Each entry is removed from the Items collection of its parent, which the cast takes
            // to be a MenuItem, and its click handler is detached.
            foreach (MenuItem menuItem in mExternalToolActions.Keys)
            {
                ((MenuItem)menuItem.Parent).Items.Remove(menuItem);
                mEventExceptionsCatcher.UnsetClickEvent(
                    menuItem, ExternalToolMenuItem_Click);
            }
            mExternalToolActions.Clear();
        }

        void EnableItems()
        {
            mSeparator.IsVisible = true;

            if (mMenuItem == null)
                return;

            mMenuItem.IsVisible = true;
            mMenuItem.IsEnabled = true;
        }

        void DisableItems()
        {
            mSeparator.IsVisible = false;

            if (mMenuItem == null)
                return;

            mMenuItem.IsVisible = false;
            mMenuItem.IsEnabled = false;
        }

        static void AddExternalToolItems(
            ItemCollection existingItems,
            List<MenuItem> externalToolItems)
        {
            foreach (MenuItem externalToolItem in externalToolItems)
                existingItems.Add(externalToolItem);
        }

        /// <summary>
        /// The list is built from the dictionary keys, which after Clear hold exactly the items
        /// created here.
        /// </summary>
        List<MenuItem> BuildMenuItems(List<ExternalTool> tools)
        {
            foreach (ExternalTool externalTool in tools)
            {
                MenuItem item = MenuBuilder.BuildMenuItem(externalTool.Name);
                mEventExceptionsCatcher.SetClickEvent(
                    item, ExternalToolMenuItem_Click);
                mExternalToolActions.Add(item, externalTool);
            }

            return new List<MenuItem>(mExternalToolActions.Keys);
        }

        void BuildComponents()
        {
            mSeparator = new Separator();
            mSeparator.IsVisible = false;
        }

        Separator mSeparator;
        MenuItem mMenuItem;

        readonly IGlobalConfig mGlobalConfig;
        readonly IExternalToolsMenuOperations mOperations;

        /// <summary>
        /// Maps each menu entry currently in the submenu to the tool it launches. The keys are
        /// exactly the live entries.
        /// </summary>
        Dictionary<MenuItem, ExternalTool> mExternalToolActions =
            new Dictionary<MenuItem, ExternalTool>();

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
