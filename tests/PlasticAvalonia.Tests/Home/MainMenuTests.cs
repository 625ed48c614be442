/*
 * Builds a MainMenu with the test as its operations object and drives it through the same bridge
 * events the platform's native menu exporter raises. mEnabledActions decides which actions report
 * as enabled, and mPerformed and mShown record what the menu asked for. Enablement is only
 * refreshed when RaiseNeedsUpdate runs, so the enabled actions must be set before that call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;

using PlasticGui;

namespace PlasticAvalonia.Tests.Home
{
    public class MainMenuTests : MainMenu.IMainMenuOperations
    {
        [AvaloniaFact]
        public void MenuItemsAreEnabledAsTheViewAllowsAndRunTheirActionOrShowTheirView()
        {
            MainMenu mainMenu = new MainMenu(this, PlasticFlavor.PlasticX);

            NativeMenu actions = SubMenu(mainMenu, PlasticLocalization.Name.MainMenuActions);
            NativeMenuItem refresh = Item(actions, PlasticLocalization.Name.MainMenuRefresh);
            NativeMenuItem merge = Item(actions, PlasticLocalization.Name.MergeButton);
            // Only Refresh is enabled, so Merge, in the same submenu, is expected to come out
            // disabled.
            mEnabledActions.Add(MainMenuAction.Refresh);

            // What the platform does before it shows the menu.
            typeof(INativeMenuExporterEventsImplBridge).GetMethod(
                "RaiseNeedsUpdate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(actions, null);
            Assert.True(refresh.IsEnabled);
            Assert.False(merge.IsEnabled);

            ((INativeMenuItemExporterEventsImplBridge)refresh).RaiseClicked();
            ((INativeMenuItemExporterEventsImplBridge)merge).RaiseClicked();
            // Both items were clicked but only Refresh is recorded, so a click on a disabled item
            // must not reach PerformAction.
            Assert.Equal(new[] { MainMenuAction.Refresh }, mPerformed);

            NativeMenu views = SubMenu(mainMenu, PlasticLocalization.Name.MainMenuView);
            ((INativeMenuItemExporterEventsImplBridge)Item(
                views, PlasticLocalization.Name.ViewRepositoriesToolbarMenuEntry)).RaiseClicked();
            // IsEnabled for views always returns true here, so the click is expected to reach
            // ShowView.
            Assert.Equal(new[] { ViewType.Repositories }, mShown);

            mainMenu.Dispose();
        }

        static NativeMenu SubMenu(MainMenu mainMenu, PlasticLocalization.Name header)
        {
            return Item(mainMenu.Menu, header).Menu;
        }

        static NativeMenuItem Item(NativeMenu menu, PlasticLocalization.Name header)
        {
            // Matches by the localized header, so a missing or duplicated header makes Single()
            // throw.
            return menu.Items.OfType<NativeMenuItem>()
                .Single(i => i.Header == PlasticLocalization.GetString(header));
        }

        bool MainMenu.IMainMenuOperations.IsEnabled(ViewType viewType) { return true; }
        void MainMenu.IMainMenuOperations.ShowView(ViewType viewType) { mShown.Add(viewType); }
        bool MainMenu.IMainMenuOperations.IsEnabled(MainMenuAction action) { return mEnabledActions.Contains(action); }
        void MainMenu.IMainMenuOperations.PerformAction(MainMenuAction action) { mPerformed.Add(action); }

        readonly List<MainMenuAction> mEnabledActions = new List<MainMenuAction>();
        readonly List<MainMenuAction> mPerformed = new List<MainMenuAction>();
        readonly List<ViewType> mShown = new List<ViewType>();
    }
}
