/*
 * Builds and owns the switch-workspace context menu: recent workspaces first, then a separator,
 * then entries for the workspaces and repositories views. A PlasticThreadPool worker loads the
 * recent list, and it is swapped in under mLock. GetMenu rebuilds the menu from the last loaded
 * list on each call. Clicking a recent entry posts an open of that workspace to the dispatcher,
 * which also records it as recent. The two view entries post calls to the matching IOpenWorkspace
 * methods. Click handlers are attached through an EventExceptionsCatcher and detached when a menu
 * is replaced or Dispose runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;
using AppUiFramework.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;

using Codice.LogWrapper;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticGui;
using PlasticGui.EventTracking;
using PlasticGui.WorkspaceWindow.Topbar;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class SwitchWorkspaceButtonMenu
    {
        /// <summary>
        /// Both properties return items from the most recently built menu and are null before the
        /// first GetMenu call.
        /// </summary>
        internal MenuItem ViewWorkspacesMenuItem => mViewWorkspacesMenuItem;
        internal MenuItem ViewRepositoriesMenuItem => mViewRepositoriesMenuItem;

        internal SwitchWorkspaceButtonMenu(IOpenWorkspace openWorkspace)
        {
            mOpenWorkspace = openWorkspace;
        }

        /// <summary>
        /// The stored workspace decides which menu icon is drawn as current. The workspace is also
        /// added to the recent list in the background.
        /// </summary>
        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mCurrentWkInfo = wkInfo;

            InitRecentWorkspaceList(wkInfo);
        }

        /// <summary>
        /// Reloads the list without adding an entry. On failure the error is only logged and the
        /// previous list stays in use.
        /// </summary>
        internal void ReloadRecentWorkspaces()
        {
            PlasticThreadPool.Run(delegate
            {
                try
                {
                    SetRecentWorkspaces(LoadRecentWorkspaces());
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Error reloading recent workspaces: {0}", ex.Message);
                    mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Returns null until a background load has set the list. Before a new menu replaces the
        /// old one, the old menu's click handlers are detached.
        /// </summary>
        internal ContextMenu GetMenu()
        {
            if (GetRecentWorkspaces() == null)
                return null;

            if (mContextMenu != null)
                DisposeContextMenu(mContextMenu);

            mContextMenu = CreateContextMenu();

            return mContextMenu;
        }

        internal void Dispose()
        {
            if (mContextMenu == null)
                return;

            DisposeContextMenu(mContextMenu);
        }

        /// <summary>
        /// Tags are compared by reference against the two private sentinel objects. Any other tag
        /// falls through and is treated as a WorkspaceInfo; for a recent entry the tag is the
        /// WorkspaceInfo set in CreateContextMenu.
        /// </summary>
        async void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;

                if (menuItem.Tag == mViewWorkspacesMenuItemTag)
                {
                    TrackFeatureUseEvent.For(
                        PlasticGui.EventTracking.GetEventCloudOrganization.Default(),
                        "switch workspace button view workspaces");

                    PlasticDispatcher.Post(mOpenWorkspace.ShowWorkspacesView);
                    return;
                }

                if (menuItem.Tag == mViewRepositoriesMenuItemTag)
                {
                    TrackFeatureUseEvent.For(
                        PlasticGui.EventTracking.GetEventCloudOrganization.Default(),
                        "switch workspace button view repositories");

                    PlasticDispatcher.Post(mOpenWorkspace.ShowRepositoriesView);
                    return;
                }

                // If the tag is not a WorkspaceInfo, `as` yields null and OpenWorkspace returns
                // without acting.
                PlasticDispatcher.Post(() => OpenWorkspace(menuItem.Tag as WorkspaceInfo));
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void OpenWorkspace(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            // The chosen workspace is recorded as recent before it is opened.
            InitRecentWorkspaceList(wkInfo);

            mOpenWorkspace.OpenWorkspace(wkInfo);
        }

        void InitRecentWorkspaceList(WorkspaceInfo wkInfo)
        {
            // Temporary workspaces are never added to the recent list.
            if (wkInfo.IsTemporary)
                return;

            PlasticThreadPool.Run(delegate
            {
                try
                {
                    // A fresh list is built from all workspaces, the new entry is added and the
                    // result is saved. Only then is it published to GetMenu.
                    var recentWorkspaces = LoadRecentWorkspaces();
                    recentWorkspaces.Add(wkInfo);
                    recentWorkspaces.Save();
                    SetRecentWorkspaces(recentWorkspaces);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Error loading recent workspaces: {0}", ex.Message);
                    mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
                }
            });
        }

        ContextMenu CreateContextMenu()
        {
            List<Control> menuItems = new List<Control>();

            // Menu order follows the order returned by AsList.
            foreach (WorkspaceInfo wkInfo in GetRecentWorkspaces().AsList())
            {
                var menuItem = MenuBuilder.BuildMenuItem(
                    wkInfo.Name, GetWorkspaceImage(wkInfo));
                menuItem.Tag = wkInfo;
                menuItems.Add(menuItem);
            }

            // The separator appears only when at least one recent entry exists, so an empty list
            // shows just the two view entries.
            if (menuItems.Count > 0)
                menuItems.Add(new Separator());

            mViewWorkspacesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewWorkspacesToolbarMenuEntry));
            // The view items are recreated on every rebuild, but they keep the same sentinel tags,
            // so the checks in MenuItem_Click still match.
            mViewWorkspacesMenuItem.Tag = mViewWorkspacesMenuItemTag;

            mViewRepositoriesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewRepositoriesToolbarMenuEntry));
            mViewRepositoriesMenuItem.Tag = mViewRepositoriesMenuItemTag;

            menuItems.Add(mViewWorkspacesMenuItem);
            menuItems.Add(mViewRepositoriesMenuItem);

            // OfType skips the separator, so only MenuItem instances get click handlers.
            foreach (MenuItem menuItem in GetMenuItems(menuItems))
            {
                mEventExceptionsCatcher.SetClickEvent(
                    menuItem, MenuItem_Click);
            }

            return MenuBuilder.BuildMenu(menuItems);
        }

        Image GetWorkspaceImage(WorkspaceInfo wkInfo)
        {
            // Compares by Id. The result is false while no current workspace has been set.
            bool isCurrent = mCurrentWkInfo?.Id.Equals(wkInfo.Id) ?? false;

            IImage icon = PlasticImages.GetWorkspaceIcon(
                isCurrent, wkInfo.IsDynamic, ThemeBrushes.Name.BaseElementsAccentColor);

            return Images.CreateMenuImage(icon);
        }

        void DisposeContextMenu(ContextMenu menu)
        {
            // Detaching the handlers stops the replaced menu's items from still calling
            // MenuItem_Click.
            foreach (MenuItem menuItem in GetMenuItems(menu.Items))
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    menuItem, MenuItem_Click);
            }
        }

        static IEnumerable<MenuItem> GetMenuItems(IEnumerable menuItems)
        {
            return menuItems.OfType<MenuItem>();
        }

        RecentWorkspacesList LoadRecentWorkspaces()
        {
            // A null array from the API becomes an empty list. The list size setting comes from
            // the RecentWorkspacesCount configuration value.
            WorkspaceInfo[] wkInfos = Plastic.API.GetAllWorkspacesArray();

            List<WorkspaceInfo> wkList = wkInfos == null ?
                new List<WorkspaceInfo>() : wkInfos.ToList();

            return new RecentWorkspacesList(
                PlasticGuiConfig.Get().Configuration.RecentWorkspacesCount,
                wkList);
        }

        RecentWorkspacesList GetRecentWorkspaces()
        {
            // The list is written from pool threads and read on the UI side, so both the read and
            // the write take mLock.
            lock (mLock)
            {
                return mRecentWorkspaceList;
            }
        }

        void SetRecentWorkspaces(RecentWorkspacesList recentWorkspaces)
        {
            lock (mLock)
            {
                mRecentWorkspaceList = recentWorkspaces;
            }
        }

        readonly IOpenWorkspace mOpenWorkspace;

        readonly object mLock = new object();

        WorkspaceInfo mCurrentWkInfo;
        RecentWorkspacesList mRecentWorkspaceList;
        ContextMenu mContextMenu;       
        MenuItem mViewWorkspacesMenuItem;
        MenuItem mViewRepositoriesMenuItem;

        /// <summary>
        /// Private sentinel objects that mark the two view entries. A workspace tag can never be
        /// the same reference as either one.
        /// </summary>
        readonly object mViewWorkspacesMenuItemTag = new object();
        readonly object mViewRepositoriesMenuItemTag = new object();

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        static readonly ILog mLog = LogManager.GetLogger("SwitchWorkspaceButtonMenu");
    }
}
