// Stands in for the UI framework's menu factory: menu items, context menus and flyouts.
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Media;

namespace AppUiFramework.Menu
{
    public static class MenuBuilder
    {
        public static MenuItem BuildMenuItem(string header)
        {
            MenuItem result = new MenuItem();
            result.Header = header;
            return result;
        }

        /// <summary>
        /// The tag travels with the item, so one click handler serves many items.
        /// </summary>
        public static MenuItem BuildMenuItem(string header, object tag)
        {
            MenuItem result = BuildMenuItem(header);
            result.Tag = tag;
            return result;
        }

        public static MenuItem BuildMenuItem(string header, IImage icon)
        {
            MenuItem result = BuildMenuItem(header);
            result.Icon = ControlBuilder.Images.CreateImage(icon);
            return result;
        }

        public static MenuItem BuildMenuItem(string header, PlasticImages.Name icon)
        {
            return BuildMenuItem(header, PlasticImages.GetImage(icon));
        }

        public static CheckMenuItem BuildCheckMenuItem(string header)
        {
            return new CheckMenuItem(header);
        }

        public static ContextMenu BuildMenu(IEnumerable<Control> items)
        {
            ContextMenu result = new ContextMenu();
            // an item a menu leaves out (built only when a feature is on) comes as null
            foreach (Control item in items)
            {
                if (item != null)
                    result.Items.Add(item);
            }
            return result;
        }

        public static MenuFlyout BuildMenuFlyout(params Control[] items)
        {
            MenuFlyout result = new MenuFlyout();
            foreach (Control item in items)
                result.Items.Add(item);
            return result;
        }

        public static MenuFlyout BuildMenuFlyout(string placeholder)
        {
            return new MenuFlyout();
        }
    }
}
