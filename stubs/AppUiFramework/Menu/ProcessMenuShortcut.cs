// Stands in for the UI framework's menu shortcuts: a key that matches an enabled item's gesture runs that item.
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace AppUiFramework.Menu
{
    public static class ProcessMenuShortcut
    {
        public static bool IsShortcutAvailableForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            return FindItem(menu, keyEvent) != null;
        }

        public static void ForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            MenuItem item = FindItem(menu, keyEvent);
            if (item == null || !item.IsEnabled || !item.IsVisible)
                return;

            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            keyEvent.Handled = true;
        }

        static MenuItem FindItem(ItemsControl parent, KeyEventArgs keyEvent)
        {
            foreach (object child in parent.Items)
            {
                MenuItem item = child as MenuItem;
                if (item == null)
                    continue;

                if (item.InputGesture != null && item.InputGesture.Matches(keyEvent))
                    return item;

                MenuItem nested = FindItem(item, keyEvent);
                if (nested != null)
                    return nested;
            }
            return null;
        }
    }
}
