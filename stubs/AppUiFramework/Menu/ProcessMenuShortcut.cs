// Stands in for the UI framework's menu shortcuts: a key press runs the enabled menu item whose
// gesture it matches.
using System.Linq;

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

            if (item == null || !item.IsEnabled)
                return;

            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        static MenuItem FindItem(ContextMenu menu, KeyEventArgs keyEvent)
        {
            if (menu == null)
                return null;

            return menu.Items.OfType<MenuItem>().FirstOrDefault(
                i => i.InputGesture != null && i.InputGesture.Matches(keyEvent));
        }
    }
}
