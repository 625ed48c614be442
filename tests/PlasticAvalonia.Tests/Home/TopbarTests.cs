/*
 * Hosts a Topbar in a shown PlasticWindowBase and drives its home button and options menu by
 * raising click events and running menu commands directly. The test is both the home container and
 * the options window handler, and counts the calls it gets. Theme and zoom are changed and then
 * put back, and the window is closed in finally.
 */
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;
using Xunit;

using AppUiFramework;
using AppUiFramework.Theme;
using PlasticGui;

using PlasticAvalonia.WorkspaceWindow.Topbar;

namespace PlasticAvalonia.Tests.Home
{
    public class TopbarTests : Topbar.IHomeContainer, OptionsContextMenuButton.IWindowHandler
    {
        [AvaloniaFact]
        public void HomeAndOptionsMenuGoHomeSwitchTheThemeZoomAndOpenPreferences()
        {
            Topbar topbar = new Topbar(PlasticFlavor.Work, this, this);
            // KeepWindowSize is the resize behaviour used when zooming changes the content's
            // scale.
            PlasticWindowBase window = new PlasticWindowBase(PlasticWindowBase.ZoomResizeBehaviour.KeepWindowSize);
            window.Content = topbar;
            window.Show();

            try
            {
                topbar.HomeButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Assert.Equal(1, mHomeShown);

                AppTheme.Name theme = AppTheme.CurrentTheme;
                OptionsContextMenuButton options = topbar.OptionsContextMenuButton;
                options.DarkThemeMenuItem.MenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                Assert.NotEqual(theme, AppTheme.CurrentTheme);
                // A second click switches back, so the theme read at the start is restored for
                // later tests.
                options.DarkThemeMenuItem.MenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                Assert.Equal(theme, AppTheme.CurrentTheme);

                // The zoom items are found as the only options item with its own ItemsSource.
                MenuItem[] zoomItems = options.Menu.ItemsSource.OfType<MenuItem>()
                    .Single(m => m.ItemsSource != null).ItemsSource.OfType<MenuItem>().ToArray();
                zoomItems[1].Command.Execute(null);
                // After zooming the window's content is a LayoutTransformControl whose
                // ScaleTransform holds the factor; the comparison uses 2 decimal places.
                ScaleTransform scale = (ScaleTransform)((LayoutTransformControl)window.Content).LayoutTransform;
                Assert.Equal(1.1, scale.ScaleX, 2);
                // From 1.1 the first zoom item brings the scale back to 1.0.
                zoomItems[0].Command.Execute(null);
                scale = (ScaleTransform)((LayoutTransformControl)window.Content).LayoutTransform;
                Assert.Equal(1.0, scale.ScaleX, 2);

                options.Menu.ItemsSource.OfType<MenuItem>()
                    .Single(m => (string)m.Header == PlasticLocalization.GetString(
                        PlasticLocalization.Name.PlasticPreferences))
                    .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                Assert.Equal(1, mPreferencesLaunched);
            }
            finally
            {
                // Closing in finally releases the window even when an assertion fails.
                window.Close();
            }
        }

        void Topbar.IHomeContainer.ShowHomePanel() { mHomeShown++; }
        void Topbar.IHomeContainer.HideHomePanel() { }
        bool Topbar.IHomeContainer.IsHomePanelVisible() { return false; }

        void OptionsContextMenuButton.IWindowHandler.LaunchPreferencesWindow() { mPreferencesLaunched++; }
        void OptionsContextMenuButton.IWindowHandler.LaunchAboutWindow() { }
        void OptionsContextMenuButton.IWindowHandler.LaunchNewVersionWindow() { }
        void OptionsContextMenuButton.IWindowHandler.CloseApplication() { }

        int mHomeShown;
        int mPreferencesLaunched;
    }
}
