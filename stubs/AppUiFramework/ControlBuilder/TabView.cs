// Stands in for the UI framework's tab control factory.
using System.Collections.Generic;

using Avalonia.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class TabView
    {
        public static TabItem CreateTabItem(string header)
        {
            TabItem result = new TabItem();
            result.Header = header;
            return result;
        }

        public static TabControl CreateTabControl(params TabItem[] items)
        {
            TabControl result = new TabControl();
            AddTabItems(result, items);
            result.SelectedIndex = 0;
            return result;
        }

        /// <summary>
        /// A strip of buttons, one per tab, that selects the tabs; the tab control's own headers
        /// are hidden so that only the strip shows them.
        /// </summary>
        public static Panel CreateHeaderPanel(TabControl tabControl)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Avalonia.Layout.Orientation.Horizontal;

            int index = 0;
            foreach (TabItem item in tabControl.Items)
            {
                int tabIndex = index++;
                Avalonia.Controls.Primitives.ToggleButton button =
                    new Avalonia.Controls.Primitives.ToggleButton();
                button.Content = item.Header;
                button.IsChecked = tabControl.SelectedIndex == tabIndex;
                button.Click += (sender, e) => tabControl.SelectedIndex = tabIndex;
                tabControl.SelectionChanged += (sender, e) =>
                    button.IsChecked = tabControl.SelectedIndex == tabIndex;
                item.IsVisible = false;
                result.Children.Add(button);
            }

            return result;
        }

        public static void AddTabItems(TabControl tabControl, IEnumerable<TabItem> items)
        {
            foreach (TabItem item in items)
                tabControl.Items.Add(item);
        }
    }
}
