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

        public static void AddTabItems(TabControl tabControl, IEnumerable<TabItem> items)
        {
            foreach (TabItem item in items)
                tabControl.Items.Add(item);
        }
    }
}
