// Stands in for the UI framework's menu item with a check mark.
using Avalonia.Controls;

namespace AppUiFramework.Menu
{
    public class CheckMenuItem
    {
        public MenuItem MenuItem { get { return mMenuItem; } }

        public bool IsChecked
        {
            get { return mMenuItem.IsChecked; }
            set { mMenuItem.IsChecked = value; }
        }

        public CheckMenuItem(string header)
        {
            mMenuItem = new MenuItem();
            mMenuItem.Header = header;
            mMenuItem.ToggleType = MenuItemToggleType.CheckBox;
        }

        readonly MenuItem mMenuItem;
    }
}
