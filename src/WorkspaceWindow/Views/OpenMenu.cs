/*
 * Builds the open submenu of a context menu, with Open and Open with entries and, optionally, an
 * entry that shows items in the file manager, and sends each click to the IOpenMenuOperations it
 * was given. One of the two Build methods creates the items and stores them in fields, so one of
 * them has to run before UpdateMenuItems or Dispose. UpdateMenuItems enables the entries from an
 * OpenMenuOperations flag set for the current selection. Dispose removes the click handlers
 * through the same EventExceptionsCatcher that added them.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Open;

using PlasticAvalonia.WorkspaceWindow.Views.ExternalTools;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// The open submenu of a view's context menu: open, open with a chosen program and, where
    /// the items are on disk, show them in the file manager.
    /// </summary>
    internal class OpenMenu
    {
        /// <summary>
        /// The catcher comes from the caller and is not created here; every click handler of this
        /// menu is added and removed through it.
        /// </summary>
        internal OpenMenu(
            IOpenMenuOperations operations,
            EventExceptionsCatcher eventExceptionsCatcher)
        {
            mOperations = operations;
            mEventExceptionsCatcher = eventExceptionsCatcher;
        }

        internal MenuItem BuildComponents()
        {
            return Build(true);
        }

        internal MenuItem BuildComponentsWithoutOpenInExplorerOption()
        {
            return Build(false);
        }

        /// <summary>
        /// The submenu is enabled while any of its entries is; the external tools are reloaded
        /// for the same selection.
        /// </summary>
        internal void UpdateMenuItems(
            OpenMenuOperations operations, ExternalToolsMenu externalToolsMenu)
        {
            // Each entry follows its own flag. For example, Open | OpenInExplorer enables Open and
            // the file manager entry and disables Open with.
            mOpenMenuItem.IsEnabled = operations.HasFlag(OpenMenuOperations.Open);
            mOpenWithMenuItem.IsEnabled = operations.HasFlag(OpenMenuOperations.OpenWith);

            // The file manager entry is null when the menu was built without it.
            if (mOpenInExplorerMenuItem != null)
                mOpenInExplorerMenuItem.IsEnabled = operations.HasFlag(OpenMenuOperations.OpenInExplorer);

            mSubmenuItem.IsEnabled = operations != OpenMenuOperations.None;

            externalToolsMenu.UpdateMenuItems();
        }

        internal void Dispose()
        {
            // Handlers are removed by the same method references that Build passed to
            // SetClickEvent.
            mEventExceptionsCatcher.UnsetClickEvent(mOpenMenuItem, OpenMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mOpenWithMenuItem, OpenWithMenuItem_Click);

            if (mOpenInExplorerMenuItem != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mOpenInExplorerMenuItem, OpenInExplorerMenuItem_Click);
        }

        void OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mOperations.Open();
        }

        void OpenWithMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mOperations.OpenWith();
        }

        void OpenInExplorerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mOperations.OpenInExplorer();
        }

        /// <summary>
        /// Each call creates all items again and overwrites the fields. The file manager entry is
        /// created, and added last, only when bWithOpenInExplorer is true; otherwise its field
        /// stays null on a first build.
        /// </summary>
        MenuItem Build(bool bWithOpenInExplorer)
        {
            mOpenMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mOpenMenuItem, OpenMenuItem_Click);

            mOpenWithMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenWithMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mOpenWithMenuItem, OpenWithMenuItem_Click);

            mSubmenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Open));
            mSubmenuItem.Items.Add(mOpenMenuItem);
            mSubmenuItem.Items.Add(mOpenWithMenuItem);

            if (!bWithOpenInExplorer)
                return mSubmenuItem;

            mOpenInExplorerMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenInExplorerMenuOption));
            mEventExceptionsCatcher.SetClickEvent(
                mOpenInExplorerMenuItem, OpenInExplorerMenuItem_Click);
            mSubmenuItem.Items.Add(mOpenInExplorerMenuItem);

            return mSubmenuItem;
        }

        MenuItem mSubmenuItem;
        MenuItem mOpenMenuItem;
        MenuItem mOpenWithMenuItem;
        MenuItem mOpenInExplorerMenuItem;

        readonly IOpenMenuOperations mOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher;
    }
}
