// Stands in for the UI framework's keyboard shortcuts of a context menu: a key that matches an
// enabled item's gesture runs that item, as a click would.
using System.Collections.Generic;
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

        // true when the key ran an item
        public static bool ForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            MenuItem item = FindItem(menu, keyEvent);

            if (item == null)
                return false;

            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            keyEvent.Handled = true;
            return true;
        }

        static MenuItem FindItem(ContextMenu menu, KeyEventArgs keyEvent)
        {
            return GetItems(menu.Items.OfType<MenuItem>()).FirstOrDefault(
                item => item.IsEnabled
                    && item.InputGesture != null
                    && item.InputGesture.Matches(keyEvent));
        }

        static IEnumerable<MenuItem> GetItems(IEnumerable<MenuItem> items)
        {
            foreach (MenuItem item in items)
            {
                yield return item;

                foreach (MenuItem child in GetItems(item.Items.OfType<MenuItem>()))
                    yield return child;
            }
        }
    }
}
