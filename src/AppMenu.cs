/*
 * Rebuilds the application's native menu so that About, website and Preferences entries come
 * first, followed by the menu's earlier entries minus its first. Initialize creates a single
 * instance and Dispose tears it down; both are guarded, so repeated calls do nothing. Click
 * handlers and the menu's update handler are hooked through an EventExceptionsCatcher, and
 * DoDispose unhooks the same four. The IWindowHandler given at start-up opens the windows and
 * decides whether About and Preferences are enabled.
 */
using Avalonia;
using Avalonia.Controls;

using PlasticGui;

using Codice.Utils;

using AppUiFramework.Exceptions;

namespace PlasticAvalonia
{
    internal class AppMenu
    {
        /// <summary>
        /// Callbacks the menu uses to open windows and to check whether a workspace window is
        /// active.
        /// </summary>
        internal interface IWindowHandler
        {
            void LaunchPreferencesWindow();
            void LaunchAboutWindow();
            bool HasActiveWorkspaceWindow();
        }

        internal static void Initialize(
            IWindowHandler windowHandler,
            PlasticFlavor flavor)
        {
            // A second call keeps the first instance, even when it passes a different handler or
            // flavor.
            if (mInstance != null)
                return;

            mInstance = new AppMenu(windowHandler, flavor);
        }

        internal static void Dispose()
        {
            if (mInstance == null)
                return;

            mInstance.DoDispose();
            // Clearing the field lets a later Initialize build the menu again.
            mInstance = null;
        }

        AppMenu(
            IWindowHandler windowHandler,
            PlasticFlavor flavor)
        {
            mWindowHandler = windowHandler;
            BuildComponents(flavor);
        }

        void DoDispose()
        {
            // With no native menu, BuildComponents hooked nothing, so there is nothing to unhook.
            // Only the handlers are removed; the items stay in the menu.
            if (mAppMenu == null)
                return;

            mEventExceptionsCatcher.UnsetUpdateNeededEvent(mAppMenu, Menu_NeedsUpdate);
            mEventExceptionsCatcher.UnsetClickEvent(mAboutMenuItem, AboutMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mWebsiteMenuItem, WebsiteMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPreferencesMenuItem, PreferencesMenuItem_Click);
        }

        void AboutMenuItem_Click(object sender, System.EventArgs e)
        {
            mWindowHandler.LaunchAboutWindow();
        }

        void WebsiteMenuItem_Click(object sender, System.EventArgs e)
        {
            OpenBrowser.TryOpen(UnityUrl.UnityWebsite.DevOps());
        }

        void PreferencesMenuItem_Click(object sender, System.EventArgs e)
        {
            mWindowHandler.LaunchPreferencesWindow();
        }

        void Menu_NeedsUpdate(object sender, System.EventArgs e)
        {
            // About and Preferences are enabled only while the handler reports an active workspace
            // window; the website item is never changed here.
            bool isEnabled = mWindowHandler.HasActiveWorkspaceWindow();
            mAboutMenuItem.IsEnabled = isEnabled;
            mPreferencesMenuItem.IsEnabled = isEnabled;
        }

        void BuildComponents(PlasticFlavor flavor)
        {
            // If the application has no native menu, no items are created and no events are
            // hooked.
            mAppMenu = NativeMenu.GetMenu(Application.Current);

            if (mAppMenu == null)
                return;

            mEventExceptionsCatcher.SetUpdateNeededEvent(mAppMenu, Menu_NeedsUpdate);

            // The existing items are copied before Clear so they can be appended after the new
            // ones.
            var minimizedItems = new System.Collections.Generic.List<NativeMenuItemBase>(mAppMenu.Items);
            mAppMenu.Items.Clear();

            mAboutMenuItem = new NativeMenuItem(PlasticLocalization.GetString(
                PlasticFlavorExtensions.IsPlastic(flavor) ?
                    PlasticLocalization.Name.AboutPlastic :
                    PlasticLocalization.Name.AboutGluon));
            mEventExceptionsCatcher.SetClickEvent(mAboutMenuItem, AboutMenuItem_Click);

            mWebsiteMenuItem = new NativeMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.UnityWebSite));
            mEventExceptionsCatcher.SetClickEvent(mWebsiteMenuItem, WebsiteMenuItem_Click);

            mPreferencesMenuItem = new NativeMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.Preferences));
            mPreferencesMenuItem.Gesture = Ui.GetPlasticShortcut.ForAppMenuPreferences();
            mEventExceptionsCatcher.SetClickEvent(mPreferencesMenuItem, PreferencesMenuItem_Click);

            mAppMenu.Add(mAboutMenuItem);

            mAppMenu.Add(mWebsiteMenuItem);
            mAppMenu.Add(new NativeMenuItemSeparator());

            mAppMenu.Add(mPreferencesMenuItem);

            // The first original item is dropped and the rest keep their order: original items [A,
            // B, C] end up as About, website, separator, Preferences, B, C.
            minimizedItems.RemoveAt(0);
            foreach (var nativeMenuItem in minimizedItems)
            {
                mAppMenu.Add(nativeMenuItem);
            }
        }

        NativeMenu mAppMenu;
        NativeMenuItem mAboutMenuItem;
        NativeMenuItem mWebsiteMenuItem;
        NativeMenuItem mPreferencesMenuItem;

        static AppMenu mInstance;

        readonly IWindowHandler mWindowHandler;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
