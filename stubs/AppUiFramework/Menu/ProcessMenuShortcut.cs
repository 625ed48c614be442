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

        // items of menus that are not open (the sub-items of split buttons)
        public static bool IsShortcutAvailableForKeyEvent(List<MenuItem> items, KeyEventArgs keyEvent)
        {
            return FindItem(items, keyEvent) != null;
        }

        public static bool ForKeyEvent(List<MenuItem> items, KeyEventArgs keyEvent)
        {
            return Run(FindItem(items, keyEvent), keyEvent);
        }

        // true when the key ran an item
        public static bool ForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            return Run(FindItem(menu, keyEvent), keyEvent);
        }

        static bool Run(MenuItem item, KeyEventArgs keyEvent)
        {
            if (item == null)
                return false;

            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            keyEvent.Handled = true;
            return true;
        }

        static MenuItem FindItem(ContextMenu menu, KeyEventArgs keyEvent)
        {
            return FindItem(menu.Items.OfType<MenuItem>(), keyEvent);
        }

        static MenuItem FindItem(IEnumerable<MenuItem> items, KeyEventArgs keyEvent)
        {
            return GetItems(items).FirstOrDefault(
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
