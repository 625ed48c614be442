// Stands in for the UI framework's menu factory: menu items, check items and flyouts.
using System.Collections.Generic;

using Avalonia.Controls;

namespace AppUiFramework.Menu
{
    public static class MenuBuilder
    {
        public static MenuItem BuildMenuItem(string text)
        {
            return new MenuItem { Header = text };
        }

        public static CheckMenuItem BuildCheckMenuItem(string text)
        {
            return new CheckMenuItem(BuildMenuItem(text));
        }

        public static MenuFlyout BuildMenuFlyout(params Control[] items)
        {
            MenuFlyout result = new MenuFlyout();

            foreach (Control item in items)
                result.Items.Add(item);

            return result;
        }
    }

    public class CheckMenuItem
    {
        public MenuItem MenuItem { get; private set; }

        public bool IsChecked
        {
            get { return MenuItem.IsChecked; }
            set { MenuItem.IsChecked = value; }
        }

        public CheckMenuItem(MenuItem menuItem)
        {
            MenuItem = menuItem;
            MenuItem.ToggleType = MenuItemToggleType.CheckBox;
        }
    }
}
