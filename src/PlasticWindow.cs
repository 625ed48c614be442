/*
 * Main desktop window that holds a topbar, a banner, a status bar and one content area, and swaps
 * that area between a home panel listing repositories and workspaces and a workspace panel for one
 * open workspace. Each panel is created the first time it is needed and then reused, and a panel
 * counts as visible only while it is a child of the content area. The currently open workspace is
 * kept in one field that opening sets and the delete listeners clear, and it decides whether the
 * back button shows. Keyboard shortcuts, window activation and folder drag-and-drop are routed to
 * whichever panel is showing, and closing saves window settings and disposes the parts unless the
 * workspace panel cancels it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Controls.DialogHostAvalonia;
using AppUiFramework.Controls.Notifications;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.Threading;
using CodiceApp;
using Codice.CM.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.WebApi;
using Codice.Utils;
using PlasticAvalonia.Home;
using PlasticAvalonia.Home.Repositories;
using PlasticAvalonia.NewVersion;
using PlasticAvalonia.Preferences;
using PlasticAvalonia.Ui;
using static PlasticAvalonia.Ui.NotifyStatusBar;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.Banner;
using PlasticAvalonia.WorkspaceWindow.Topbar;
using PlasticAvalonia.WorkspaceWindow.Topbar.UserInfo;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.NewVersion;
using PlasticGui.NewVersion.NewVersionUpdater;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Home.Workspaces.WorkspaceOperations;
using PlasticGui.WorkspaceWindow.Home.Repositories.RepositoryOperations;
using Plastic = PlasticGui.Plastic;

namespace PlasticAvalonia
{
    /// <summary>
    /// The window passes itself into HomePanel, WorkspacePanel and Topbar, so those child parts
    /// call back into it through the interfaces listed here.
    /// </summary>
    public class PlasticWindow : PlasticWindowBase,
        IOpenWorkspace,
        Topbar.IHomeContainer,
        HomePanel.ITopbarContainer,
        UserInfoPanel.IUserInfoChangeListener,
        RepositoryMenuOperations.IGetViewSwitcher,
        IDeleteWorkspacesListener,
        IDeleteRepositoriesListener
    {
        /// <summary>
        /// Null until OnApplyTemplate has run.
        /// </summary>
        internal WindowNotificationControl WindowNotificationControl { get { return mWindowNotificationControl; } }
        internal DialogHost DialogHost { get { return mDialogHost; } }
        internal WindowStatusBar StatusBar { get { return mStatusBar; } }
        /// <summary>
        /// Null until the first workspace is opened.
        /// </summary>
        internal WorkspacePanel WorkspacePanel { get { return mWorkspacePanel; } }
        /// <summary>
        /// Null until the home panel is first shown.
        /// </summary>
        internal HomePanel HomePanel { get { return mHomePanel; } }
        /// <summary>
        /// Null when no workspace is open, or after the open workspace or its repository was
        /// deleted.
        /// </summary>
        internal WorkspaceInfo WorkspaceInfo { get { return mCurrentWkInfo; } }
        internal Topbar Topbar { get { return mTopbar; } }
        internal INewVersionUpdater NewVersionUpdater { get { return mNewVersionUpdater; } }
        internal IPlasticWebRestApi RestApi { get { return mRestApi; } }
        internal LaunchWindow.IWindowHandler LaunchWindowHandler { get { return mLaunchWindowHandler; } }

        /// <summary>
        /// The construction order matters: the window must be configured and its parts built before
        /// the new-version logic, which takes the topbar's options button and the status bar's
        /// download bar.
        /// </summary>
        internal PlasticWindow(
            IPlasticWebRestApi restApi,
            LaunchWindow.IWindowHandler launchWindowHandler,
            XMergeLauncher.IWindowHandler mergeWindowLauncher,
            OptionsContextMenuButton.IWindowHandler optionsContextMenuWindowHandler,
            PreferencesWindow.IWindowHandler preferencesWindowHandler,
            NewVersionNotificationLogic.IApplicationCloser applicationCloser,
            PingEventLoop pingEventLoop,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows)
            : base(default(PlasticWindowBase.ZoomResizeBehaviour))
        {
            mRestApi = restApi;
            mLaunchWindowHandler = launchWindowHandler;
            mMergeWindowLauncher = mergeWindowLauncher;
            mPreferencesWindowHandler = preferencesWindowHandler;
            mPingEventLoop = pingEventLoop;
            mGuiHelpEvents = guiHelpEvents;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;

            // Restores the saved size and hooks the window events before any child controls exist.
            InitializeWindow();
            // Must run before the notification logic below, which dereferences mTopbar and
            // mStatusBar.
            BuildComponents(optionsContextMenuWindowHandler);

            mNewVersionUpdater = new NewVersionUpdater(restApi, PlasticTimerBuilder.Get());
            mNewVersionNotificationLogic = new NewVersionNotificationLogic(
                mTopbar.OptionsContextMenuButton,
                mStatusBar.DownloadNewVersionBar,
                applicationCloser,
                mNewVersionUpdater,
                NewVersionNotificationLogic.AppToStartAfterUpgrade.None,
                DownloadTask.Get());

            // Started only after the notification logic that receives this updater has been built.
            mNewVersionUpdater.Start();
        }

        /// <summary>
        /// True only if the home panel exists and is currently inside the content area.
        /// </summary>
        internal bool IsHomePanelVisible()
        {
            return IsPanelVisible(mHomePanel, mContent);
        }

        internal bool IsWorkspacePanelVisible()
        {
            return IsPanelVisible(mWorkspacePanel, mContent);
        }

        /// <summary>
        /// Repositories and Workspaces always switch to the home panel. Any other view is forwarded
        /// only while the workspace panel is showing, so a workspace view shortcut pressed on the
        /// home panel does nothing.
        /// </summary>
        internal void ShowView(ViewType viewType)
        {
            if (viewType == ViewType.Repositories ||
                viewType == ViewType.Workspaces)
            {
                ShowHomePanel(viewType);
                return;
            }

            if (IsWorkspacePanelVisible())
                WorkspacePanel.WorkspaceView.ShowView(viewType);
        }

        /// <summary>
        /// Produces a title of the form "workspace name - localized client name (assembly
        /// version)".
        /// </summary>
        internal void UpdateTitle(WorkspaceInfo wkInfo)
        {
            string wkName = wkInfo.Name;
            string plasticName = PlasticLocalization.GetString(PlasticLocalization.Name.PlasticWorkspaceClient);
            string plasticVersion = ApplicationVersion.GetExecutingAssemblyVersion().ToString();

            Title = $@"{wkName} - {plasticName} ({plasticVersion})";
        }

        void IOpenWorkspace.OpenWorkspace(WorkspaceInfo wkInfo)
        {
            OpenWorkspace(wkInfo);
        }

        void IOpenWorkspace.OpenWorkspace(WorkspaceInfo wkInfo, ViewType viewToShow)
        {
            OpenWorkspace(wkInfo, viewToShow);
        }

        /// <summary>
        /// Opens the workspace as usual, then asks its view to update the workspace contents.
        /// </summary>
        void IOpenWorkspace.OpenWorkspaceAndUpdate(WorkspaceInfo wkInfo)
        {
            OpenWorkspace(wkInfo);
            mWorkspacePanel.WorkspaceView.UpdateWorkspace();
        }

        /// <summary>
        /// Delegates the path to the launch window handler with an empty trace span instead of
        /// opening it in this window's content area.
        /// </summary>
        void IOpenWorkspace.LaunchWorkspaceWindow(string wkPath, bool shouldCloseOtherWorkspaceWindows)
        {
            mLaunchWindowHandler.OpenWorkspace(
                wkPath, shouldCloseOtherWorkspaceWindows, TraceTimer.Span.Empty);
        }

        void IOpenWorkspace.ShowWorkspacesView()
        {
            ShowHomePanel(ViewType.Workspaces);
        }

        void IOpenWorkspace.ShowRepositoriesView()
        {
            ShowHomePanel(ViewType.Repositories);
        }

        void Topbar.IHomeContainer.ShowHomePanel()
        {
            ShowHomePanel();
        }

        /// <summary>
        /// Swaps the workspace panel back into the content area and reactivates its view, undoing
        /// the deactivation done when the home panel was shown.
        /// </summary>
        void Topbar.IHomeContainer.HideHomePanel()
        {
            ReplaceView(mContent, mWorkspacePanel);

            mTopbar.ShowForWorkspaceView();
            mWorkspacePanel.WorkspaceView.OnPlasticWindowActivated();
        }

        /// <summary>
        /// The home panel decides when the topbar is shown or hidden.
        /// </summary>
        void HomePanel.ITopbarContainer.ShowTopbar()
        {
            mTopbar.IsVisible = true;
        }

        void HomePanel.ITopbarContainer.HideTopbar()
        {
            mTopbar.IsVisible = false;
        }

        bool Topbar.IHomeContainer.IsHomePanelVisible()
        {
            return IsHomePanelVisible();
        }

        /// <summary>
        /// Re-syncs the home sidebar selection with the open workspace whenever the user info
        /// selection changes.
        /// </summary>
        void UserInfoPanel.IUserInfoChangeListener.OnSelectionChanged()
        {
            OnHomeSelectionDataChanged(mCurrentWkInfo);
        }

        /// <summary>
        /// Yields null when no workspace panel or view has been created yet.
        /// </summary>
        IViewSwitcher RepositoryMenuOperations.IGetViewSwitcher.Get()
        {
            return mWorkspacePanel?.WorkspaceView?.Sidebar;
        }

        /// <summary>
        /// If any deleted workspace equals the open one, the window forgets it and hides the back
        /// button, since there is no workspace to return to. With no open workspace or no match,
        /// nothing changes.
        /// </summary>
        void IDeleteWorkspacesListener.OnDeleteWorkspaces(IList<WorkspaceInfo> wkInfos)
        {
            if (mCurrentWkInfo == null)
                return;

            // S2159 This is the only public EqualsTo right now
            bool isDeleted = false;
            foreach (WorkspaceInfo wkInfo in wkInfos)
            {
                if (wkInfo.Equals(mCurrentWkInfo)) // NOSONAR
                {
                    isDeleted = true;
                    break;
                }
            }

            if (!isDeleted)
                return;

            mCurrentWkInfo = null;
            mTopbar.BackButton.IsVisible = false;
        }

        /// <summary>
        /// Compares each deleted repository's spec with the spec of the repository the open
        /// workspace belongs to; a match clears the open workspace the same way deleting the
        /// workspace does.
        /// </summary>
        void IDeleteRepositoriesListener.OnDeleteRepositories(IList<RepositoryInfo> repInfos)
        {
            if (mCurrentWkInfo == null)
                return;

            // S2159 This is the only public EqualsTo right now
            bool isDeleted = false;
            foreach (RepositoryInfo repInfo in repInfos)
            {
                if (repInfo.GetRepSpec().Equals( // NOSONAR
                        Plastic.API.GetRepositorySpec(mCurrentWkInfo)))
                {
                    isDeleted = true;
                    break;
                }
            }

            if (!isDeleted)
                return;

            mCurrentWkInfo = null;
            mTopbar.BackButton.IsVisible = false;
        }

        /// <summary>
        /// Shows the home panel on its current view and hands it back to the caller.
        /// </summary>
        internal HomePanel OpenHome()
        {
            return ShowHomePanel();
        }

        /// <summary>
        /// Wraps the window's event handlers; the same instance registers them in InitializeWindow
        /// and removes them in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// The notification control is created here, which is why the property and the bounds
        /// handler must cope with it being null earlier.
        /// </summary>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            mWindowNotificationControl = new WindowNotificationControl(this);
            // At most three notifications are shown at once.
            mWindowNotificationControl.MaxItems = 3;
            mWindowNotificationControl.Margin = new Thickness(0, 0, 0, 17);
        }

        /// <summary>
        /// Reopens the workspace on the sidebar view last saved for its id in the GUI config file.
        /// </summary>
        internal void OpenWorkspace(WorkspaceInfo wkInfo)
        {
            OpenWorkspace(wkInfo, SidebarSettings.GetLoadedView(
                PlasticGuiConfig.GetConfigFile(), wkInfo.Id));
        }

        /// <summary>
        /// Opens a workspace in this window, reusing the workspace panel if one already exists. The
        /// steps run in order: ignore rules and title, an empty content area during the metadata
        /// check, then the panel is inserted and opened before the window state is updated.
        /// </summary>
        internal void OpenWorkspace(
            WorkspaceInfo wkInfo,
            ViewType viewToShow)
        {
            InitIgnoredRules.ForWorkspace(wkInfo);

            UpdateTitle(wkInfo);

            // Empties the content area so neither panel shows while the metadata check below runs.
            ReplaceView(mContent, null);

            // Created on the first open only; later calls reuse it for other workspaces. The
            // window passes itself for four callback roles.
            if (mWorkspacePanel == null)
            {
                mWorkspacePanel = new WorkspacePanel(
                    this,
                    this,
                    this,
                    this,
                    mTopbar,
                    mRestApi,
                    mMergeWindowLauncher,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows);
            }

            mWorkspacePanel.WorkspaceTopbar.SetWorkspace(wkInfo);

            // A progress message shows for the length of the synchronous metadata upgrade call and
            // is cleared right after it.
            mStatusBar.SetStatusBarMessage(new Message(
                Message.Type.Progress,
                PlasticLocalization.GetString(PlasticLocalization.Name.Waiting)));

            Plastic.API.UpgradeWorkspaceMetadataAfterOrgUnificationNeeded(wkInfo);

            mStatusBar.SetStatusBarMessage(null);

            ReplaceView(mContent, mWorkspacePanel);

            mWorkspacePanel.OpenWorkspace(
                wkInfo,
                viewToShow,
                this,
                mPreferencesWindowHandler);

            // The view may be null, so activation is skipped in that case.
            mWorkspacePanel.WorkspaceView?.OnPlasticWindowActivated();
            // Recorded only after the panel has opened the workspace; the back button and the
            // delete listeners read this field.
            mCurrentWkInfo = wkInfo;
            // The ping loop is optional and may be null.
            mPingEventLoop?.SetWorkspace(wkInfo);
            // Syncs the home sidebar selection; the back button is left alone because the
            // workspace panel is now visible.
            OnHomeSelectionDataChanged(wkInfo);
            mBanner.ShowForWorkspace(wkInfo);

            mTopbar.ShowForWorkspaceView();
        }

        /// <summary>
        /// Opens preferences on the Diff and Merge tab unless told otherwise. The sidebar is null
        /// when no workspace has been opened.
        /// </summary>
        internal void LaunchPreferencesWindow(
            Preferences.PreferencesToolbarArea.TabItem tabToSelect = Preferences.PreferencesToolbarArea.TabItem.DiffAndMerge)
        {
            PreferencesWindow.ShowAsync(
                mRestApi,
                PlasticFlavor.Work,
                tabToSelect,
                this,
                mPreferencesWindowHandler,
                mWorkspacePanel?.WorkspaceView?.Sidebar);
        }

        internal void LaunchAboutWindow()
        {
            AboutWindow.ShowAsync(
                PlasticLocalization.GetString(PlasticLocalization.Name.About), this);
        }

        internal void ShowNewVersionDialog()
        {
            NewVersionDialog.ShowAsync(
                mStatusBar, mNewVersionNotificationLogic, mNewVersionUpdater, this);
        }

        /// <summary>
        /// Switches the content area to the home panel and returns it. Only the first call creates
        /// the panel, so openWorkspace, mCurrentWkInfo and mWorkspacePanel are taken as they are at
        /// that moment and are not passed again later.
        /// </summary>
        internal HomePanel ShowHomePanel(
            ViewType viewType = default(ViewType),
            IOpenWorkspace openWorkspace = null)
        {
            mTopbar.ShowForHomeView();

            if (mHomePanel == null)
                mHomePanel = new HomePanel(
                    this,
                    mStatusBar,
                    openWorkspace ?? this,
                    mRestApi,
                    mCurrentWkInfo,
                    this,
                    this,
                    this,
                    this,
                    PlasticFlavor.Work,
                    mWorkspacePanel);

            // The back button shows only when there is an open workspace to go back to.
            mTopbar.BackButton.IsVisible = (mCurrentWkInfo != null);

            // The enum's default value means no specific view was requested, so the home panel
            // keeps its current view.
            if (viewType != default(ViewType))
                mHomePanel.ShowView(viewType);

            // If home is already showing, the title, focus and workspace deactivation steps below
            // are skipped.
            if (IsHomePanelVisible())
                return mHomePanel;

            SetDefaultTitle();

            ReplaceView(mContent, mHomePanel);

            // The workspace view is told it lost focus, matching the activation done in
            // HideHomePanel and OpenWorkspace.
            mWorkspacePanel?.WorkspaceView.OnPlasticWindowDeactivated();
            mHomePanel.SetKeyboardFocusToFirstControl();

            return mHomePanel;
        }

        /// <summary>
        /// Syncs the home sidebar selection with the given workspace, which may be null. While home
        /// is showing, the back button is visible only if a workspace is open.
        /// </summary>
        void OnHomeSelectionDataChanged(WorkspaceInfo wkInfo)
        {
            // Either the home panel or its sidebar may not exist yet.
            mHomePanel?.Sidebar?.SetSelection(wkInfo);

            // While the workspace panel is showing, the back button is left as it is.
            if (IsWorkspacePanelVisible())
                return;

            mTopbar.BackButton.IsVisible = (mCurrentWkInfo != null);
        }

        void InitializeWindow()
        {
            Icon = PlasticImages.GetApplicationWindowIcon();

            // Restores the size and position saved under the "plasticwindow" section, passing 1300
            // by 800 as the default size.
            WindowConfiguration.LoadWindowConfig(
                this, DEFAULT_WIDTH, DEFAULT_HEIGHT,
                PlasticGuiConfig.GetConfigFile(), WORKSPACE_WINDOW_SECTION);

            // The window cannot be resized below 1050 by 500.
            MinWidth = 1050;
            MinHeight = 500;

            // Handlers are hooked through the catcher rather than directly, and Dispose must
            // unhook each one through it.
            mEventExceptionsCatcher.SetClosingEvent(this, Window_Closing);
            mEventExceptionsCatcher.SetActivatedEvent(this, Window_Activated);
            mEventExceptionsCatcher.SetDeactivatedEvent(this, Window_Deactivated);

            mEventExceptionsCatcher.SetKeyDownEvent(this, Window_KeyDown);
        }

        /// <summary>
        /// Called only from Window_Closing once closing was not cancelled. It unhooks the window
        /// events first, then disposes the parts; the home and workspace panels may never have been
        /// created.
        /// </summary>
        void Dispose()
        {
            mEventExceptionsCatcher.UnsetClosingEvent(this, Window_Closing);
            mEventExceptionsCatcher.UnsetActivatedEvent(this, Window_Activated);
            mEventExceptionsCatcher.UnsetDeactivatedEvent(this, Window_Deactivated);
            mEventExceptionsCatcher.UnsetKeyDownEvent(this, Window_KeyDown);

            mTopbar.Dispose();
            mHomePanel?.Dispose();
            mWorkspacePanel?.Dispose(true);
            mStatusBar.Dispose();
            mNewVersionNotificationLogic.Dispose();
            ((IDisposable)mNewVersionUpdater).Dispose();

            mDragDropWindowDecorator.Dispose();
        }

        /// <summary>
        /// The workspace panel gets the first chance to cancel closing. If it cancels, nothing is
        /// saved or disposed and the window stays open.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            mWorkspacePanel?.OnPlasticWindowClosing(e);

            if (e.Cancel)
                return;

            // Saves the window size before all configuration is written, so the save below
            // includes it.
            WindowConfiguration.SaveWindowConfig(
                this, PlasticGuiConfig.GetConfigFile(), WORKSPACE_WINDOW_SECTION);

            ConfigurationManager.SaveAll();

            Dispose();
        }

        /// <summary>
        /// Runs after the window has closed, removing it from the window handler's registry.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            WindowHandler.UnregisterWorkspaceWindow();
        }

        /// <summary>
        /// Handles the preferences shortcut; refresh and view shortcuts are handled separately in
        /// Window_KeyDown.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (GetPlasticShortcut.ForAppMenuPreferences().Matches(e))
                LaunchPreferencesWindow();
        }

        /// <summary>
        /// Activation is forwarded only to the panel that is showing: the workspace view, or the
        /// home sidebar.
        /// </summary>
        void Window_Activated(object sender, System.EventArgs e)
        {
            if (IsWorkspacePanelVisible())
                mWorkspacePanel.WorkspaceView?.OnPlasticWindowActivated();

            if (IsHomePanelVisible())
                mHomePanel.Sidebar?.OnPlasticWindowActivated();
        }

        void Window_Deactivated(object sender, System.EventArgs e)
        {
            if (IsWorkspacePanelVisible())
                mWorkspacePanel.WorkspaceView?.OnPlasticWindowDeactivated();
        }

        /// <summary>
        /// Handles the refresh shortcut, then checks every view type for a matching shortcut. The
        /// loop does not stop at the first match, so each view whose gesture matches is shown in
        /// turn.
        /// </summary>
        void Window_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (GetPlasticShortcut.ForRefresh().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                RefreshCurrentView();
            }

            foreach (ViewType viewType in Enum.GetValues(typeof(ViewType)))
            {
                KeyGesture keyGesture = GetPlasticShortcut.ForShowView(
                    viewType, PlasticFlavor.Work);

                // Some view types have no shortcut for this flavor.
                if (keyGesture == null)
                    continue;

                if (!keyGesture.Matches(keyEvent))
                    continue;

                keyEvent.Handled = true;
                ShowView(viewType);
            }
        }

        /// <summary>
        /// Refreshes whichever panel is showing; since only one is in the content area at a time,
        /// at most one branch runs.
        /// </summary>
        void RefreshCurrentView()
        {
            if (IsWorkspacePanelVisible())
                mWorkspacePanel.WorkspaceView.Sidebar.RefreshCurrentView();

            if (IsHomePanelVisible())
                mHomePanel.Sidebar?.RefreshCurrentView();
        }

        /// <summary>
        /// The clear and the add are wrapped in BeginInit and EndInit so they happen as one batch.
        /// Passing null just empties the panel.
        /// </summary>
        static void ReplaceView(Panel contentPanel, Control controlToAdd)
        {
            contentPanel.BeginInit();

            contentPanel.Children.Clear();

            if (controlToAdd != null)
                contentPanel.Children.Add(controlToAdd);

            contentPanel.EndInit();
        }

        /// <summary>
        /// Title used while home is showing: the client name and version, with no workspace name.
        /// </summary>
        void SetDefaultTitle()
        {
            string plasticName =PlasticLocalization.GetString(PlasticLocalization.Name.PlasticWorkspaceClient);
            string plasticVersion = ApplicationVersion.GetExecutingAssemblyVersion().ToString();

            Title = plasticName + " (" + plasticVersion + ")";
        }

        /// <summary>
        /// Builds the fixed layout once. The dialog host wraps everything; inside it the header,
        /// the overlay progress control around the content area, and the status bar are docked
        /// together.
        /// </summary>
        void BuildComponents(OptionsContextMenuButton.IWindowHandler optionsContextMenuWindowHandler)
        {
            mStatusBar = WindowStatusBar.CreateForPlasticWorkspaceWindow();
            DockPanel fullContentPanel = new DockPanel();
            mContent = new DockPanel();

            mTopbar = new Topbar(
                PlasticFlavor.Work, optionsContextMenuWindowHandler, this);

            mBanner = new Banner();

            // The content area is not added directly; the overlay wraps it so progress can be
            // drawn over whichever panel is showing.
            OverlayProgressControl mOverlayProgressControl =
                new OverlayProgressControl(mContent);

            fullContentPanel.AddChildren(
                CreateHeader(),
                null,
                mOverlayProgressControl,
                null,
                mStatusBar,
                DockPanelChildrenOrder.Fill);

            mDialogHost = new DialogHost();
            // Clicking outside an open dialog closes it.
            mDialogHost.CloseOnClickAway = true;
            mDialogHost.Content = fullContentPanel;

            Content = mDialogHost;

            // Progress shows through the overlay, with no extra controls listed.
            mProgressControls = new ProgressControlsForViews(
                mOverlayProgressControl, Array.Empty<Control>());

            mDragDropContentPanel = new DragDropContentPanel(
                this, this, mProgressControls, false);

            // The decorator asks CanDrop, then calls OnDragEnter and OnDrop for accepted drags.
            mDragDropWindowDecorator = new DragDropWindowDecorator(
                this, mDragDropContentPanel, CanDrop, OnDragEnter, OnDrop);
        }

        Control CreateHeader()
        {
            DockPanel headerPanel = new DockPanel();

            // Puts the banner one layer above the topbar, so the banner is drawn on top where the
            // two overlap.
            mBanner.ZIndex = mTopbar.ZIndex + 1;

            headerPanel.AddChildren(
                mBanner, null, mTopbar, null, null, DockPanelChildrenOrder.Fill);

            return headerPanel;
        }

        /// <summary>
        /// Only a drag of exactly one folder is accepted.
        /// </summary>
        bool CanDrop(DragEventArgs e)
        {
            return e.IsSingleFolderSelection();
        }

        /// <summary>
        /// Passes the full path of the dragged folder to the drag-and-drop panel; a drag with no
        /// folder is ignored.
        /// </summary>
        void OnDragEnter(DragEventArgs e)
        {
            IStorageFolder folder = e.GetFirstFolder();
            if (folder == null)
                return;
            
            mDragDropContentPanel.OnDragEnter(
                FileSystemOperation.GetFullPath(folder.Path));
        }

        void OnDrop(DragEventArgs e)
        {
            IStorageFolder folder = e.GetFirstFolder();
            if (folder == null)
                return;
            
            // The Shift key state is passed along so the drop can behave differently when Shift is
            // held.
            mDragDropContentPanel.OnDrop(
                FileSystemOperation.GetFullPath(folder.Path),
                KeyboardEvents.IsShiftPressed(e),
                mRestApi);
        }

        /// <summary>
        /// Keeps the notification overlay the same size as the window whenever the window bounds
        /// change, once OnApplyTemplate has created it.
        /// </summary>
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == Visual.BoundsProperty)
            {
                if (mWindowNotificationControl == null)
                    return;

                Rect newBounds = (Rect)change.NewValue;
                mWindowNotificationControl.Width = newBounds.Width;
                mWindowNotificationControl.Height = newBounds.Height;
            }
        }

        /// <summary>
        /// A panel that was never created counts as not visible.
        /// </summary>
        static bool IsPanelVisible(Control childPanel, Panel contentPanel)
        {
            return childPanel != null && contentPanel.Children.Contains(childPanel);
        }

        DialogHost mDialogHost;
        Banner mBanner;
        Topbar mTopbar;
        HomePanel mHomePanel;
        WorkspacePanel mWorkspacePanel;
        /// <summary>
        /// The one slot that holds either the home panel or the workspace panel, or nothing.
        /// </summary>
        DockPanel mContent;
        WindowStatusBar mStatusBar;
        DragDropWindowDecorator mDragDropWindowDecorator;
        DragDropContentPanel mDragDropContentPanel;
        IProgressControls mProgressControls;
        WindowNotificationControl mWindowNotificationControl;
        /// <summary>
        /// The workspace currently open in this window.
        /// </summary>
        WorkspaceInfo mCurrentWkInfo;
        readonly IPlasticWebRestApi mRestApi;
        readonly LaunchWindow.IWindowHandler mLaunchWindowHandler;
        readonly XMergeLauncher.IWindowHandler mMergeWindowLauncher;
        readonly PreferencesWindow.IWindowHandler mPreferencesWindowHandler;
        readonly PingEventLoop mPingEventLoop;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        readonly INewVersionUpdater mNewVersionUpdater;
        readonly NewVersionNotificationLogic mNewVersionNotificationLogic;

        const int DEFAULT_WIDTH = 1300;
        const int DEFAULT_HEIGHT = 800;
        /// <summary>
        /// Config section used both to load and to save this window's size.
        /// </summary>
        const string WORKSPACE_WINDOW_SECTION = "plasticwindow";
    }
}
