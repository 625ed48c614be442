/*
 * Fills a parent menu item with the targets for moving the selected changes. The first entry moves
 * them to a new changelist, followed by one entry per existing changelist returned by
 * GetTargetChangelists. UpdateMenuItems rebuilds the per-changelist entries on every call but
 * reuses the new-changelist entry. It also records each handler it attaches, so those handlers can
 * be detached before the next rebuild and on Dispose.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using AppUiFramework.Menu;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists
{
    internal class MoveToChangelistMenu
    {
        internal MoveToChangelistMenu(
            WorkspaceInfo wkInfo,
            IChangelistMenuOperations changelistMenuOperations)
        {
            mWkInfo = wkInfo;
            mChangelistMenuOperations = changelistMenuOperations;
        }

        internal void Dispose()
        {
            // The new-changelist item is created only by UpdateMenuItems, so it is still null if
            // the menu was never filled.
            if (mNewMenuItem != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mNewMenuItem,
                    NewChangelist_Click);
            }

            DisposeEventHandlers();
        }

        internal void UpdateMenuItems(
            MenuItem parentMenuItem,
            List<ChangeInfo> changes,
            List<ChangeListInfo> involvedChangelists)
        {
            if (mNewMenuItem == null)
            {
                mNewMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NewChangelistWithFiles));
                mEventExceptionsCatcher.SetClickEvent(mNewMenuItem,
                    NewChangelist_Click);
            }

            // The reused item carries the current change list in Tag, so a click moves the latest
            // selection rather than the one from the item's first build.
            mNewMenuItem.Tag = changes;

            // Detaches the handlers from the previous build's per-changelist items, which are
            // dropped when ItemsSource is replaced below.
            DisposeEventHandlers();

            List<Control> items = new List<Control>();
            items.Add(mNewMenuItem);

            List<string> targetChangelists = GetTargetChangelists.ForInvolvedChangelists(
                mWkInfo, involvedChangelists);

            // The separator appears only when at least one existing changelist is offered as a
            // target.
            if (targetChangelists.Count > 0)
                items.Add(new Separator());

            foreach (string changelist in targetChangelists)
            {
                // Each entry carries the changelist name and the changes; Changelist_Click reads
                // them back from Header and Tag.
                MenuItem newItem = MenuBuilder.BuildMenuItem(changelist, changes);
                AddEventHandler(newItem);
                items.Add(newItem);
            }

            parentMenuItem.ItemsSource = items.ToArray();
        }

        void NewChangelist_Click(object sender, EventArgs args)
        {
            mChangelistMenuOperations.MoveToNewChangelist(
                (List<ChangeInfo>)((MenuItem)sender).Tag);
        }

        void Changelist_Click(object sender, EventArgs args)
        {
            MenuItem item = (MenuItem)sender;
            mChangelistMenuOperations.MoveToChangelist(
                (List<ChangeInfo>)item.Tag, (string)item.Header);
        }

        void AddEventHandler(MenuItem menuItem)
        {
            // Stores this exact delegate instance in mEventHandlers, so the same instance can
            // later be passed to UnsetClickEvent.
            EventHandler<Avalonia.Interactivity.RoutedEventArgs> eventHandler = Changelist_Click;

            mEventExceptionsCatcher.SetClickEvent(menuItem, eventHandler);
            mEventHandlers.Add(menuItem, eventHandler);
        }

        void DisposeEventHandlers()
        {
            foreach (MenuItem menuItem in mEventHandlers.Keys)
            {
                mEventExceptionsCatcher.UnsetClickEvent(menuItem, mEventHandlers[menuItem]);
            }

            mEventHandlers.Clear();
        }

        MenuItem mNewMenuItem;

        readonly WorkspaceInfo mWkInfo;
        readonly IChangelistMenuOperations mChangelistMenuOperations;
        readonly Dictionary<MenuItem, EventHandler<Avalonia.Interactivity.RoutedEventArgs>> mEventHandlers =
            new Dictionary<MenuItem, EventHandler<Avalonia.Interactivity.RoutedEventArgs>>();

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
