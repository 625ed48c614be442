// Stands in for the UI framework's handling of table events: the context menu opens where the
// user clicked, and a double tap acts only on a row (not on headers or empty space).
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace AppUiFramework.DataGrid
{
    public static class ProcessDataGridEvent
    {
        public interface IPlasticContextMenu
        {
            void Popup(Control control, Point position);
        }

        public static void ContextRequested(
            Control table, IPlasticContextMenu menu, Control sender, ContextRequestedEventArgs e)
        {
            Point position;
            if (!e.TryGetPosition(sender, out position))
                position = new Point(0, 0);

            menu.Popup(sender, position);
            e.Handled = true;
        }

        public static void DoubleTapped(Control table, Action action, RoutedEventArgs args)
        {
            Visual source = args.Source as Visual;

            if (source != null && source.FindAncestorOfType<TreeDataGridRow>(true) == null &&
                source.FindAncestorOfType<ListBoxItem>(true) == null)
                return;

            args.Handled = true;
            action();
        }
    }
}
