/*
 * Builds a topbar options button whose dropdown menu holds new-version entries, preferences, a
 * dark theme toggle, a zoom submenu, help, about and a switch to the other application flavor,
 * plus a dashboard link in the cloud edition. The constructor builds every item, attaches click
 * handlers through one EventExceptionsCatcher and syncs the theme check mark; Dispose detaches the
 * same handlers. An external new-version check drives IPushNotification to choose which version
 * entry is visible and to show or hide a dot drawn over the button. Window-level actions go
 * through the IWindowHandler passed in. SetWorkspace supplies the workspace used by the flavor
 * switch and for event tracking.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Menu;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;
using Codice.Utils;

using PlasticGui;
using PlasticGui.EventTracking;
using static PlasticGui.NewVersion.NewVersionNotificationLogic;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    public class OptionsContextMenuButton : Panel, IPushNotification
    {
        /// <summary>
        /// Callbacks into the hosting window for actions this control cannot perform itself, such
        /// as opening other windows or closing the application.
        /// </summary>
        public interface IWindowHandler
        {
            void LaunchPreferencesWindow();
            void LaunchAboutWindow();
            void LaunchNewVersionWindow();
            void CloseApplication();
        }

        internal ContextMenu Menu {
            get { return mMenu; }
        }

        internal MenuItem UpdateVersionMenuItem
        {
            get { return mUpdateVersionMenuItem; }
        }

        internal MenuItem InstallVersionMenuItem
        {
            get { return mInstallVersionMenuItem; }
        }

        internal MenuItem CheckForUpdatesMenuItem
        {
            get { return mCheckForUpdatesMenuItem; }
        }

        internal MenuItem OpenUnityDashboardMenuItem
        {
            get { return mOpenUnityDashboardMenuItem; }
        }

        internal MenuItem DocumentationMenuItem
        {
            get { return mDocumentationMenuItem; }
        }

        internal Control PushNotification
        {
            get { return mPushNotification; }
        }

        internal CheckMenuItem DarkThemeMenuItem
        {
            get { return mDarkThemeMenuItem; }
        }

        /// <summary>
        /// The flavor is stored before BuildComponents because the about and switch item labels
        /// depend on it; UpdateMenuItems then sets the dark theme check from the theme currently
        /// applied.
        /// </summary>
        internal OptionsContextMenuButton(
            IWindowHandler windowHandler,
            PlasticGui.PlasticFlavor flavor)
        {
            mWindowHandler = windowHandler;

            mFlavor = flavor;

            BuildComponents();

            UpdateMenuItems();
        }

        /// <summary>
        /// May stay null; TrackEvent then reports against the default cloud organization instead of
        /// a repository.
        /// </summary>
        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// Mirrors the nine SetClickEvent calls in BuildComponents. The separators and zoom items
        /// have no click handlers to remove, because the zoom items use commands.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDarkThemeMenuItem.MenuItem, DarkTheme_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPreferencesMenuItem, Preferences_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAboutMenuItem, About_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDocumentationMenuItem, Documentation_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSwitchToPlasticGluonMenuItem, SwitchToPlasticGluon_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUpdateVersionMenuItem, UpdateVersion_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mInstallVersionMenuItem, InstallVersion_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCheckForUpdatesMenuItem, CheckForUpdates_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mOpenUnityDashboardMenuItem, OpenUnityDashboard_Click);
        }

        /// <summary>
        /// Shows the update entry and the dot, and hides the check-for-updates entry so it is not
        /// offered alongside the new-version notice.
        /// </summary>
        void IPushNotification.ShowForUpdate()
        {
            mUpdateVersionMenuItem.IsVisible = true;
            mPushNotification.IsVisible = true;
            mCheckForUpdatesMenuItem.IsVisible = false;
        }

        /// <summary>
        /// Stores the callback that InstallVersion_Click later invokes, then changes visibility the
        /// same way as ShowForUpdate but for the install entry.
        /// </summary>
        void IPushNotification.ShowForInstall(Action installNewVersionAction)
        {
            mInstallNewVersion = installNewVersionAction;

            mInstallVersionMenuItem.IsVisible = true;
            mPushNotification.IsVisible = true;
            mCheckForUpdatesMenuItem.IsVisible = false;
        }

        /// <summary>
        /// Returns the menu to its initial state from BuildComponents: both version entries and the
        /// dot are hidden, and check-for-updates is shown again.
        /// </summary>
        void IPushNotification.Hide()
        {
            mInstallVersionMenuItem.IsVisible = false;
            mUpdateVersionMenuItem.IsVisible = false;
            mPushNotification.IsVisible = false;
            mCheckForUpdatesMenuItem.IsVisible = true;
        }

        /// <summary>
        /// Nothing in the menu changes when a download starts.
        /// </summary>
        void IPushNotification.NotifyDownloadNewVersionStarted()
        {
        }

        /// <summary>
        /// Flips between the light and dark themes, then re-syncs the check mark. UpdateMenuItems
        /// reads AppTheme.CurrentTheme, so the mark reflects the theme actually applied rather than
        /// the toggle state of the click.
        /// </summary>
        void DarkTheme_Click(object sender, EventArgs args)
        {
            AppTheme.SwitchTheme(AppTheme.CurrentTheme == AppTheme.Name.DarkTheme
                ? AppTheme.Name.LightTheme
                : AppTheme.Name.DarkTheme);

            UpdateMenuItems();
        }

        void Preferences_Click(object sender, EventArgs args)
        {
            mWindowHandler.LaunchPreferencesWindow();
        }

        void About_Click(object sender, EventArgs args)
        {
            mWindowHandler.LaunchAboutWindow();
        }

        void Documentation_Click(object sender, EventArgs args)
        {
            OpenBrowser.TryOpen(DOCUMENTATION_URL);
        }

        void OpenUnityDashboard_Click(object sender, EventArgs args)
        {
            OpenBrowser.TryOpen(UnityUrl.UnityDashboard.Plastic.Get());
        }

        /// <summary>
        /// When IsGluon is true for the current flavor, this launches the other application in the
        /// same workspace; otherwise it launches the Gluon one. In both cases the event is tracked
        /// first, then this application is closed through the window handler.
        /// </summary>
        void SwitchToPlasticGluon_Click(object sender, EventArgs e)
        {
            if (mFlavor.IsGluon())
            {
                TrackEvent("switch to Plastic SCM");

                LaunchPlasticX.InWorkspace(mWkInfo);
                mWindowHandler.CloseApplication();
                return;
            }

            TrackEvent("switch to Gluon");

            LaunchGluonX.InWorkspace(mWkInfo);
            mWindowHandler.CloseApplication();
        }

        void UpdateVersion_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "update version click");

            mWindowHandler.LaunchNewVersionWindow();
        }

        /// <summary>
        /// Runs the callback stored by ShowForInstall; this item only becomes visible after that
        /// call.
        /// </summary>
        void InstallVersion_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "install new version click");

            mInstallNewVersion();
        }

        /// <summary>
        /// Opens the same window as the update entry; only the tracked event name differs.
        /// </summary>
        void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "check for updates click");

            mWindowHandler.LaunchNewVersionWindow();
        }

        /// <summary>
        /// With a workspace set, the event is attributed to that workspace's repository spec; with
        /// none, for example before SetWorkspace is called, it goes to the default cloud
        /// organization.
        /// </summary>
        void TrackEvent(string featureName)
        {
            if (mWkInfo != null)
            {
                TrackFeatureUseEvent.For(
                    Plastic.API.GetRepositorySpec(mWkInfo),
                    featureName);
                return;
            }

            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                featureName);
        }

        /// <summary>
        /// The dark theme check mark is the only menu state taken from the running application
        /// rather than from IPushNotification.
        /// </summary>
        void UpdateMenuItems()
        {
            mDarkThemeMenuItem.IsChecked = AppTheme.CurrentTheme == AppTheme.Name.DarkTheme;
        }

        void BuildComponents()
        {
            mUpdateVersionMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.NotificationNewVersionAvailable),
                PlasticImages.Name.NotificationsIcon);
            // Both version entries start hidden and check-for-updates starts visible, matching the
            // state IPushNotification.Hide restores.
            mUpdateVersionMenuItem.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(mUpdateVersionMenuItem, UpdateVersion_Click);

            mInstallVersionMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.NotificationNewVersionAvailableInstall),
                PlasticImages.Name.NewVersionIcon);
            mInstallVersionMenuItem.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(mInstallVersionMenuItem, InstallVersion_Click);

            mCheckForUpdatesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckForUpdates),
                PlasticImages.Name.NewVersionIcon);
            mEventExceptionsCatcher.SetClickEvent(mCheckForUpdatesMenuItem, CheckForUpdates_Click);

            mVersionMenuSeparator = new Separator();

            mPreferencesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PlasticPreferences),
                PlasticImages.Name.Preferences);

            // Setting the gesture only displays the preferences shortcut next to the item.
            mPreferencesMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForAppMenuPreferences();

            mEventExceptionsCatcher.SetClickEvent(mPreferencesMenuItem, Preferences_Click);

            mAboutMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                mFlavor.IsGluon() ? PlasticLocalization.Name.GluonAbout : PlasticLocalization.Name.TitleAbout));
            mEventExceptionsCatcher.SetClickEvent(mAboutMenuItem, About_Click);

            mSwitchToPlasticGluonMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                mFlavor.IsGluon() ? PlasticLocalization.Name.GoToPlasticSCM : PlasticLocalization.Name.GoToGluon));
            mEventExceptionsCatcher.SetClickEvent(mSwitchToPlasticGluonMenuItem, SwitchToPlasticGluon_Click);

            mDarkThemeMenuItem = MenuBuilder.BuildCheckMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.TopbarMenuDarkTheme));
            mEventExceptionsCatcher.SetClickEvent(mDarkThemeMenuItem.MenuItem, DarkTheme_Click);

            mDocumentationMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.Help));
            mEventExceptionsCatcher.SetClickEvent(mDocumentationMenuItem, Documentation_Click);

            mOpenUnityDashboardMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.TopbarMenuOpenUnityDashboard));
            mEventExceptionsCatcher.SetClickEvent(mOpenUnityDashboardMenuItem, OpenUnityDashboard_Click);

            // The zoom submenu items run shared ZoomHandler commands instead of click handlers, so
            // nothing about them is wired through the exceptions catcher.
            mZoomMenuItem = BuildZoomMenu();

            mMenu = new ContextMenu();

            // List order is menu order: version entries first, then settings, appearance and zoom,
            // help and about, and the flavor switch last, with separators between groups.
            List<Control> menuItems = new List<Control>
            {
                mUpdateVersionMenuItem,
                mInstallVersionMenuItem,
                mCheckForUpdatesMenuItem,
                mVersionMenuSeparator,
                mPreferencesMenuItem,
                new Separator(),
                mDarkThemeMenuItem.MenuItem,
                mZoomMenuItem,
                new Separator(),
                mDocumentationMenuItem,
                mAboutMenuItem,
                new Separator(),
                mSwitchToPlasticGluonMenuItem};

            // Only the cloud edition gets the dashboard link, appended after the flavor switch;
            // its handler is still attached and detached in every edition.
            if (Codice.Client.Common.EditionToken.IsCloudEdition())
                menuItems.Add(mOpenUnityDashboardMenuItem);

            mMenu.ItemsSource = menuItems;

            Children.Add(BuildOptionsButton());
        }

        /// <summary>
        /// Builds the zoom parent item with three children; each child has a displayed shortcut
        /// gesture and a command from ZoomHandler that performs the reset, zoom in or zoom out.
        /// </summary>
        MenuItem BuildZoomMenu()
        {
            MenuItem zoomResetMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.TopbarMenuZoomReset));
            zoomResetMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForZoomReset;
            zoomResetMenuItem.Command = ZoomHandler.ZoomResetCommand;

            MenuItem zoomInMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.TopbarMenuZoomIn));
            zoomInMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForZoomIn;
            zoomInMenuItem.Command = ZoomHandler.ZoomInCommand;

            MenuItem zoomOutMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.TopbarMenuZoomOut));
            zoomOutMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForZoomOut;
            zoomOutMenuItem.Command = ZoomHandler.ZoomOutCommand;

            MenuItem result = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.TopbarMenuZoom));

            result.ItemsSource = new List<MenuItem>
            {
                zoomResetMenuItem,
                zoomInMenuItem,
                zoomOutMenuItem
            };

            return result;
        }

        /// <summary>
        /// A Grid stacks the dot over the dropdown button. The dot is added second so it draws on
        /// top, aligned to the button's top-right corner.
        /// </summary>
        Control BuildOptionsButton()
        {
            Grid grid = new Grid();

            AppUiFramework.Controls.DropDownButton result = ControlBuilder.SideBar.CreateSideBarDropDownButton(
                PlasticImages.GetImage(PlasticImages.Name.TopbarOptions, ThemeBrushes.Name.TopbarIconFill),
                mMenu);

            result.Margin = new Thickness(5, 0);
            result.Padding = new Thickness(4);
            result.MinHeight = 0;
            result.BorderThickness = new Thickness(1);

            mPushNotification = new Ellipse();
            mPushNotification.Fill = ThemeBrushes.GetBrush(ThemeBrushes.Name.DotNotificationFill);
            mPushNotification.Width = 11;
            mPushNotification.Height = 11;
            // Stroking the 11 px dot with the topbar background brush at 1.5 px gives it a ring in
            // the background color, which separates it from the button icon underneath.
            mPushNotification.Stroke = Topbar.BACKGROUND_BRUSH;
            mPushNotification.StrokeThickness = 1.5;
            mPushNotification.VerticalAlignment = VerticalAlignment.Top;
            mPushNotification.HorizontalAlignment = HorizontalAlignment.Right;
            mPushNotification.Margin = new Thickness(0, 3, 1, 0);
            // The dot starts hidden; only ShowForUpdate or ShowForInstall make it visible.
            mPushNotification.IsVisible = false;

            grid.Children.Add(result);
            grid.Children.Add(mPushNotification);

            return grid;
        }

        IWindowHandler mWindowHandler;
        WorkspaceInfo mWkInfo;
        readonly PlasticGui.PlasticFlavor mFlavor;

        /// <summary>
        /// Set by ShowForInstall and invoked when the install entry is clicked.
        /// </summary>
        Action mInstallNewVersion;

        MenuItem mUpdateVersionMenuItem;
        MenuItem mInstallVersionMenuItem;
        MenuItem mCheckForUpdatesMenuItem;
        Separator mVersionMenuSeparator;
        MenuItem mOpenUnityDashboardMenuItem;
        MenuItem mDocumentationMenuItem;
        CheckMenuItem mDarkThemeMenuItem;
        MenuItem mPreferencesMenuItem;
        MenuItem mAboutMenuItem;
        MenuItem mZoomMenuItem;
        MenuItem mSwitchToPlasticGluonMenuItem;

        Avalonia.Controls.Shapes.Ellipse mPushNotification;

        Avalonia.Controls.ContextMenu mMenu;

        const string DOCUMENTATION_URL = "https://docs.vcs-product.example";

        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = new AppUiFramework.Exceptions.EventExceptionsCatcher();
    }
}
