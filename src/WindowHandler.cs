/*
 * Routes window requests from the launch flow, menus, preferences, and the diff, merge and
 * new-version logic to the application's top-level windows. Every lookup reads the static desktop
 * lifetime, so the static members work only after a handler has been constructed or
 * InitApplicationLifetimeForTesting has run. Workspace requests resolve a path to a workspace,
 * pick or create a PlasticWindow, then tell it what to show. Each new window gets the shared main
 * menu as its native menu. Many operations act on the active PlasticWindow and return null or
 * false, or do nothing, when no such window is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls.ApplicationLifetimes;
using log4net;

using Codice;
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.Common.Avalonia;
using PlasticAvalonia.WorkspaceWindow.Topbar;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using Codice.Client.BaseCommands;
using PlasticAvalonia.Preferences;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.NewVersion;
using PlasticGui.WorkspaceWindow;
using AppUiFramework.Theme;
using AppUiFramework.WindowHandling;
using Avalonia.Controls.Notifications;

namespace PlasticAvalonia
{
    internal class WindowHandler :
        XMergeLauncher.IWindowHandler,
        MainMenu.IMainMenuOperations,
        OptionsContextMenuButton.IWindowHandler,
        DiffWindowLauncher.IWindowHandler,
        AppMenu.IWindowHandler,
        LaunchWindow.IWindowHandler,
        PreferencesWindow.IWindowHandler,
        NewVersionNotificationLogic.IApplicationCloser
    {
        /// <summary>
        /// When set, UnregisterWorkspaceWindow returns at once and never shuts the application
        /// down.
        /// </summary>
        public static bool IsUnitTesting { get; set; }

        /// <summary>
        /// Sets the static lifetime that every static lookup reads, without constructing a handler;
        /// a later constructor call overwrites it.
        /// </summary>
        internal static void InitApplicationLifetimeForTesting(
            ClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            mApplicationLifetime = applicationLifetime;
        }

        /// <summary>
        /// Returns the first open window assignable to T, in the order of the lifetime's Windows
        /// list, or default(T) when there is none.
        /// </summary>
        internal static T GetWindowOfType<T>()
        {
            return mApplicationLifetime.Windows.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Keeps the services passed on to every PlasticWindow it creates, and replaces the static
        /// lifetime, so static lookups use the lifetime given to the last handler constructed.
        /// </summary>
        internal WindowHandler(
            PingEventLoop pingEventLoop,
            GuiHelpEvents guiHelpEvents,
            IPlasticWebRestApi restApi,
            IClassicDesktopStyleApplicationLifetime applicationLifetime,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            mPingEventLoop = pingEventLoop;
            mGuiHelpEvents = guiHelpEvents;
            mRestApi = restApi;
            mApplicationLifetime = applicationLifetime;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;

            // This one MainMenu, built over this handler, is set as the native menu of each window
            // that LaunchPlasticWindow creates; its IsEnabled, ShowView and PerformAction calls
            // are answered below.
            mMainMenu = new MainMenu(this, PlasticFlavor.PlasticX);
        }

        internal void Dispose()
        {
            mMainMenu.Dispose();
        }

        internal static void LaunchPreferencesWindow()
        {
            // Opens preferences on the Diff and Merge tab; nothing happens when no workspace
            // window is active.
            GetActiveWorkspaceWindow()?.LaunchPreferencesWindow(PreferencesToolbarArea.TabItem.DiffAndMerge);
        }

        internal static void LaunchAboutWindow()
        {
            GetActiveWorkspaceWindow()?.LaunchAboutWindow();
        }

        /// <summary>
        /// Shuts the whole application down once no PlasticWindow remains in the lifetime's list,
        /// even if windows of other types are still open.
        /// </summary>
        internal static void UnregisterWorkspaceWindow()
        {
            if (IsUnitTesting)
                return;

            if (GetOpenedWorkspaceWindowsCount() == 0)
                mApplicationLifetime.Shutdown();
        }

        /// <summary>
        /// Only a PlasticWindow whose IsActive is true counts, so when none has focus this returns
        /// null.
        /// </summary>
        internal static PlasticWindow GetActiveWorkspaceWindow()
        {
            return mApplicationLifetime.Windows.OfType<PlasticWindow>()
                .Where(w => w.IsActive).FirstOrDefault();
        }

        internal static void CloseApplication()
        {
            // ToList copies the list first, so closing windows during the loop does not change the
            // collection being enumerated.
            foreach (var window in mApplicationLifetime.Windows.ToList())
                window.Close();
        }

        internal static int GetOpenedWorkspaceWindowsCount()
        {
            return mApplicationLifetime.Windows.OfType<PlasticWindow>().Count();
        }

        Avalonia.Controls.Window LaunchWindow.IWindowHandler.OpenHome(
            TraceTimer.Span launchTimer)
        {
            // Home and both create-workspace entry points always launch a new window and open its
            // home panel before anything else.
            PlasticWindow window = LaunchPlasticWindow(launchTimer);

            window.OpenHome();

            return window;
        }

        void LaunchWindow.IWindowHandler.OpenCreateWorkspaceDialog(
            TraceTimer.Span launchTimer)
        {
            PlasticWindow window = LaunchPlasticWindow(launchTimer);

            PlasticAvalonia.Home.HomePanel homePanel = window.OpenHome();

            // When the sidebar is null the dialog is skipped, but the new window showing home
            // stays open.
            homePanel.Sidebar?.OpenCreateWorkspaceDialog();
        }

        void LaunchWindow.IWindowHandler.CreateAndOpenWorkspace(
            RepositorySpec repSpec,
            TraceTimer.Span launchTimer)
        {
            PlasticWindow window = LaunchPlasticWindow(launchTimer);

            PlasticAvalonia.Home.HomePanel homePanel = window.OpenHome();

            homePanel.Sidebar?.CreateAndOpenWorkspace(repSpec);
        }

        Avalonia.Controls.Window LaunchWindow.IWindowHandler.OpenWorkspace(
            string wkPath,
            bool shouldCloseOtherWorkspaceWindows,
            TraceTimer.Span launchWorkspaceTimer)
        {
            // Reopens the view stored for this workspace id in the GUI config file; shows an error
            // naming the path and returns null when the path holds no workspace.
            WorkspaceInfo wkInfo = Plastic.API.GetWorkspaceFromPath(wkPath);

            if (wkInfo == null)
            {
                GuiMessage.ShowError(string.Format(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathClientErrorDoesntHaveValidWorkspace),
                    wkPath));
                return null;
            }

            ViewType viewToShow = SidebarSettings.GetLoadedView(
                PlasticGuiConfig.GetConfigFile(),
                wkInfo.Id);

            return OpenWorkspace(wkInfo,
                viewToShow,
                shouldCloseOtherWorkspaceWindows,
                launchWorkspaceTimer);
        }

        Avalonia.Controls.Window LaunchWindow.IWindowHandler.OpenWorkspace(
            string wkPath,
            ViewType viewToShow,
            bool shouldCloseOtherWorkspaceWindows,
            TraceTimer.Span launchTimer)
        {
            return OpenWorkspace(
                wkPath,
                viewToShow,
                shouldCloseOtherWorkspaceWindows,
                launchTimer);
        }

        Avalonia.Controls.Window LaunchWindow.IWindowHandler.OpenWorkspaceInNewWindow(
            WorkspaceInfo wkInfo,
            TraceTimer.Span launchTimer)
        {
            // Unlike the OpenWorkspace paths, this never reuses or closes an existing window.
            PlasticWindow window = LaunchPlasticWindow(launchTimer);

            window.OpenWorkspace(wkInfo);

            return window;
        }

        IEnumerable<Avalonia.Controls.Window> LaunchWindow.IWindowHandler.GetExistingWindows(TraceTimer.Span launchTimer)
        {
            // OfType is deferred, so the filter runs only when the caller enumerates the result;
            // the timer is not used.
            return mApplicationLifetime.Windows.OfType<PlasticWindow>();
        }

        Avalonia.Controls.Window LaunchWindow.IWindowHandler.OpenAnnotate(
            string wkPath, string revisionSpec, string cmPath,
            TraceTimer.Span launchTimer)
        {
            // Opens with no particular view and without closing other windows, then shows annotate
            // for the given revision and path.
            PlasticWindow window = OpenWorkspace(
                wkPath,
                ViewType.None,
                false,
                launchTimer);

            // OpenWorkspace returns null, having shown the message naming the path, when the path
            // has no workspace.
            if (window == null)
                return null;

            window.WorkspacePanel.WorkspaceView.ShowAnnotate(revisionSpec, cmPath);

            return window;
        }

        Avalonia.Controls.Window LaunchWindow.IWindowHandler.OpenItemsView(
            string wkPath,
            bool shouldCloseOtherWorkspaceWindows,
            List<string> pathsToSelect,
            TraceTimer.Span launchTimer)
        {
            return OpenItemsView(
                wkPath,
                shouldCloseOtherWorkspaceWindows,
                pathsToSelect,
                launchTimer);
        }

        void LaunchWindow.IWindowHandler.Merge(
            string srcBranch,
            string dstBranch,
            string wkPath,
            TraceTimer.Span launchWorkspaceTimer)
        {
            // An active workspace window is reused as it is, so wkPath is opened, on the incoming
            // changes view, only when no workspace window is active.
            PlasticWindow window = GetActiveWorkspaceWindow();

            if (window == null)
                window = OpenWorkspace(
                    wkPath,
                    ViewType.IncomingChangesView,
                    false,
                    launchWorkspaceTimer);

            if (window == null)
                return;

            // If WorkspacePanel is null, the whole expression is null and that null is what
            // ShowMergeToView receives as the sidebar.
            ShowMergeToView.FromArgs(srcBranch, dstBranch, window.
                WorkspacePanel?.WorkspaceView.Sidebar);
        }

        bool LaunchWindow.IWindowHandler.IsWindowOpened(Avalonia.Controls.Window window)
        {
            // Window does not overload ==, so this is reference equality against each window in
            // the lifetime's list.
            foreach (Avalonia.Controls.Window openedWindow in mApplicationLifetime.Windows.OfType<Avalonia.Controls.Window>())
            {
                if (window == openedWindow)
                    return true;
            }

            return false;
        }

        void DiffWindowLauncher.IWindowHandler.SetMainWindowIfNotSet(Avalonia.Controls.Window window)
        {
            // The first window passed in becomes the main window; later calls leave it unchanged.
            if (mApplicationLifetime.MainWindow != null)
                return;

            mApplicationLifetime.MainWindow = window;
        }

        IPendingChangesUpdater DiffWindowLauncher.IWindowHandler.GetPendingChangesUpdater()
        {
            // These four getters read from the active workspace window and return null when none
            // is active or it has no workspace panel.
            return GetActiveWorkspaceWindow()?.
                WorkspacePanel?.WorkspaceView.PendingChangesUpdater;
        }

        IIncomingChangesUpdater DiffWindowLauncher.IWindowHandler.GetIncomingChangesUpdater()
        {
            return GetActiveWorkspaceWindow()?.
                WorkspacePanel?.WorkspaceView.IncomingChangesUpdater;
        }

        IShelvedChangesUpdater DiffWindowLauncher.IWindowHandler.GetShelvedChangesUpdater()
        {
            return GetActiveWorkspaceWindow()?.
                WorkspacePanel?.WorkspaceView.ShelvedChangesUpdater;
        }

        IWorkspaceWindow DiffWindowLauncher.IWindowHandler.GetWorkspaceWindow()
        {
            return GetActiveWorkspaceWindow()?.
                WorkspacePanel?.WorkspaceView;
        }

        bool MainMenu.IMainMenuOperations.IsEnabled(ViewType viewType)
        {
            // With no active window every view is disabled; while the home panel is visible only
            // the workspace and configuration views are enabled.
            PlasticWindow window = GetActiveWorkspaceWindow();

            if (window == null)
                return false;

            if (window.IsHomePanelVisible())
            {
                return viewType == ViewType.WorkspaceView ||
                    viewType == ViewType.Configuration;
            }

            return true;
        }

        void MainMenu.IMainMenuOperations.ShowView(ViewType viewType)
        {
            GetActiveWorkspaceWindow()?.ShowView(viewType);
        }

        bool MainMenu.IMainMenuOperations.IsEnabled(MainMenuAction action)
        {
            // Exit is always enabled; any other action is enabled only when the sidebar's current
            // view implements IMainMenuActions and reports it can perform it.
            if (action == MainMenuAction.ExitApplication)
                return true;

            MainMenu.IMainMenuActions handler = GetActiveWorkspaceWindow()?.WorkspacePanel?.WorkspaceView?.Sidebar.CurrentView
                as MainMenu.IMainMenuActions;

            if (handler != null)
            {
                return handler.CanPerformAction(action);
            }

            return false;
        }

        void MainMenu.IMainMenuOperations.PerformAction(MainMenuAction action)
        {
            if (action == MainMenuAction.ExitApplication)
            {
                // Exit closes only the foreground window found for this lifetime, if any, not
                // every window.
                AppUiFramework.GetForegroundWindow.ForApp(mApplicationLifetime)?.Close();
                return;
            }

            // Other actions go to the current sidebar view when it implements IMainMenuActions and
            // are otherwise dropped.
            MainMenu.IMainMenuActions handler = GetActiveWorkspaceWindow()?.WorkspacePanel?.WorkspaceView.Sidebar.CurrentView
                as MainMenu.IMainMenuActions;

            if (handler != null)
            {
                handler.PerformAction(action);
            }
        }

        void AppMenu.IWindowHandler.LaunchAboutWindow()
        {
            // The AppMenu and OptionsContextMenuButton calls forward to the static helpers, which
            // act on the active workspace window.
            WindowHandler.LaunchAboutWindow();
        }

        void AppMenu.IWindowHandler.LaunchPreferencesWindow()
        {
            WindowHandler.LaunchPreferencesWindow();
        }

        bool AppMenu.IWindowHandler.HasActiveWorkspaceWindow()
        {
            return WindowHandler.GetActiveWorkspaceWindow() != null;
        }

        void OptionsContextMenuButton.IWindowHandler.LaunchPreferencesWindow()
        {
            WindowHandler.LaunchPreferencesWindow();
        }

        void OptionsContextMenuButton.IWindowHandler.LaunchAboutWindow()
        {
            WindowHandler.LaunchAboutWindow();
        }

        void OptionsContextMenuButton.IWindowHandler.LaunchNewVersionWindow()
        {
            GetActiveWorkspaceWindow()?.ShowNewVersionDialog();
        }

        void OptionsContextMenuButton.IWindowHandler.CloseApplication()
        {
            // Closes every open window, of any type, through the static helper.
            CloseApplication();
        }

        void PreferencesWindow.IWindowHandler.LaunchPreferencesWindowInFirstActiveWindow(
            PreferencesToolbarArea.TabItem tabToSelect)
        {
            // The owner is the active window of any type, while the sidebar comes from the active
            // workspace window and may be null; the value ShowAsync returns is not kept.
            PreferencesWindow.ShowAsync(
                mRestApi,
                PlasticFlavor.PlasticX,
                tabToSelect,
                GetActiveWindow(),
                this,
                GetActiveWorkspaceWindow()?.WorkspacePanel?.WorkspaceView?.Sidebar);
        }

        void PreferencesWindow.IWindowHandler.RestartApp()
        {
            // All windows are closed before a new process is started with no arguments and without
            // waiting; a failed start goes to the exceptions handler and leaves the windows
            // closed.
            CloseApplication();

            try
            {
                ProcessExecutor.Execute(
                    GetProcessName.ForPlasticX(),
                    string.Empty,
                    false,  // inheritConsole
                    false); // waitForExit
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException("WindowHandler", ex);
            }
        }

        System.Threading.Tasks.Task XMergeLauncher.IWindowHandler.LaunchXMergeWindow(
            Codice.CM.Client.Differences.Merge.MergeToolInfo toolInfo,
            Codice.CM.Client.Differences.Merge.MergeInfo mergeInfo)
        {
            // Text and binary merges get no owner window; only the semantic launcher below
            // receives the foreground window and yields a bool.
            return XMergeAvalonia.XMergeWindowLauncher.LaunchDialogAsync(
                toolInfo, mergeInfo);
        }

        System.Threading.Tasks.Task XMergeLauncher.IWindowHandler.LaunchBinMergeWindow(
            Codice.CM.Client.Differences.Merge.MergeToolInfo toolInfo)
        {
            return BinaryMergeAvalonia.BinaryMergeWindowLauncher.LaunchDialogAsync(toolInfo);
        }

        System.Threading.Tasks.Task<bool> XMergeLauncher.IWindowHandler
            .LaunchSemanticMergeWindow(
                Codice.CM.Client.Differences.Merge.MergeToolInfo toolInfo)
        {
            return SemanticMergeAvalonia.SemanticMergeLauncher.LaunchFromMergeToolInfo(
                AppUiFramework.GetForegroundWindow.ForApp(mApplicationLifetime),
                toolInfo);
        }

        bool NewVersionNotificationLogic.IApplicationCloser.Close()
        {
            // Reports success only when no PlasticWindow remains after each was asked to close, so
            // a window still open afterwards makes this return false.
            CloseAllPlasticWindows();

            return WindowHandler.GetOpenedWorkspaceWindowsCount() == 0;
        }

        PlasticWindow OpenWorkspace(
            string wkPath,
            ViewType viewToShow,
            bool shouldCloseOtherWorkspaceWindows,
            TraceTimer.Span launchTimer)
        {
            // Resolves a path to its workspace; on failure shows the localized error with the path
            // and returns null, which the annotate, items-view and merge paths check before using
            // the window.
            WorkspaceInfo wkInfo = Plastic.API.GetWorkspaceFromPath(wkPath);

            if (wkInfo == null)
            {
                GuiMessage.ShowError(string.Format(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathClientErrorDoesntHaveValidWorkspace),
                    wkPath));
                return null;
            }

            return OpenWorkspace(
                wkInfo,
                viewToShow,
                shouldCloseOtherWorkspaceWindows,
                launchTimer);
        }

        PlasticWindow OpenWorkspace(
            WorkspaceInfo wkInfo,
            ViewType viewToShow,
            bool shouldCloseOtherWorkspaceWindows,
            TraceTimer.Span launchTimer)
        {
            // Both callers show the message naming the path when it has no workspace, so wkInfo
            // is never null here; this message's argument would dereference it.
            if (wkInfo == null)
            {
                GuiMessage.ShowError(string.Format(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathClientErrorDoesntHaveValidWorkspace),
                    wkInfo.ClientPath));
                return null;
            }

            // The window may be an existing one that now switches to this workspace, or a newly
            // shown one, depending on the close flag.
            PlasticWindow window = GetPlasticWindow(
                shouldCloseOtherWorkspaceWindows, launchTimer);

            window.OpenWorkspace(wkInfo, viewToShow);

            return window;
        }

        PlasticWindow OpenItemsView(
            string wkPath,
            bool shouldCloseOtherWorkspaceWindows,
            List<string> pathsToSelect,
            TraceTimer.Span launchTimer)
        {
            // Opens with no particular view, then switches the workspace view to the items view
            // with the given paths selected.
            PlasticWindow window = OpenWorkspace(
                wkPath,
                ViewType.None,
                shouldCloseOtherWorkspaceWindows,
                launchTimer);

            if (window == null)
                return null;

            window.WorkspacePanel.WorkspaceView.ShowItemsView(pathsToSelect);

            return window;
        }

        PlasticWindow GetPlasticWindow(
            bool shouldCloseOtherWorkspaceWindows,
            TraceTimer.Span launchTimer)
        {
            // Without the close flag a new window is always launched. With it, the first
            // PlasticWindow in the list is kept and every other one closed, and a window is
            // launched only when none exists. Example: with windows A, B and C open and the flag
            // set, A is kept, B and C close, and the workspace opens in A.
            if (!shouldCloseOtherWorkspaceWindows)
                return LaunchPlasticWindow(launchTimer);

            PlasticWindow existingWindow = GetExistingPlasticWindow();

            if (existingWindow != null)
            {
                CloseAllOtherPlasticWindows(existingWindow);
                return existingWindow;
            }

            return LaunchPlasticWindow(launchTimer);
        }

        static PlasticWindow GetExistingPlasticWindow()
        {
            return mApplicationLifetime.Windows.OfType<PlasticWindow>().FirstOrDefault();
        }

        static Avalonia.Controls.Window GetActiveWindow()
        {
            // Any window type counts here, unlike GetActiveWorkspaceWindow; returns null when
            // nothing is active.
            return mApplicationLifetime.Windows.Where(
                    w => w.IsActive).FirstOrDefault();
        }

        PlasticWindow LaunchPlasticWindow(TraceTimer.Span launchTimer)
        {
            PlasticWindow result = null;

            // The first timed action assigns result and the second shows it, so Add must run each
            // action before it returns, or Show would be called on null.
            launchTimer.Add("Construct plastic window", () =>
            {
                result = new PlasticWindow(
                    mRestApi,
                    this,
                    this,
                    this,
                    this,
                    this,
                    mPingEventLoop,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows);

                // Every launched window shares this same main menu instance.
                Avalonia.Controls.NativeMenu.SetMenu(result, mMainMenu.Menu);
            });

            launchTimer.Add("Show plastic window", () =>
            {
                result.Show();
            });

            return result;
        }

        void CloseAllPlasticWindows()
        {
            CloseAllOtherPlasticWindows(null);
        }

        void CloseAllOtherPlasticWindows(PlasticWindow windowNotToClose)
        {
            // Copies the list before closing so the walk is not disturbed; passing null, as
            // CloseAllPlasticWindows does, keeps no window open.
            List<PlasticWindow> windows = new List<PlasticWindow>(
                mApplicationLifetime.Windows.OfType<PlasticWindow>());

            foreach (PlasticWindow window in windows)
            {
                if (window.Equals(windowNotToClose))
                    continue;

                window.Close();
            }
        }

        /// <summary>
        /// Shared by all instances and static helpers; null until a constructor or the testing
        /// initializer sets it, and every lookup in this class dereferences it.
        /// </summary>
        static IClassicDesktopStyleApplicationLifetime mApplicationLifetime;

        readonly MainMenu mMainMenu;
        readonly IPlasticWebRestApi mRestApi;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly PingEventLoop mPingEventLoop;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
    }
}
