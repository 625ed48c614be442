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
        // whether the key is one of the menu's shortcuts; callers update the items' enabled state
        // after asking, so a disabled item still counts
        public static bool IsShortcutAvailableForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            return FindItem(menu.Items.OfType<MenuItem>(), keyEvent, false) != null;
        }

        // items of menus that are not open (the sub-items of split buttons)
        public static bool IsShortcutAvailableForKeyEvent(List<MenuItem> items, KeyEventArgs keyEvent)
        {
            return FindItem(items, keyEvent, false) != null;
        }

        public static bool ForKeyEvent(List<MenuItem> items, KeyEventArgs keyEvent)
        {
            return Run(FindItem(items, keyEvent, true), keyEvent);
        }

        // true when the key ran an item
        public static bool ForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            return Run(FindItem(menu.Items.OfType<MenuItem>(), keyEvent, true), keyEvent);
        }

        static bool Run(MenuItem item, KeyEventArgs keyEvent)
        {
            if (item == null)
                return false;

            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            keyEvent.Handled = true;
            return true;
        }

        static MenuItem FindItem(IEnumerable<MenuItem> items, KeyEventArgs keyEvent, bool bEnabledOnly)
        {
            return GetItems(items).FirstOrDefault(
                item => (item.IsEnabled || !bEnabledOnly)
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
