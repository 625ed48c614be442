// Stands in for the UI framework's handling of grid events: a double tap runs the action only when
// it lands on a row.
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
        public static void DoubleTapped(TreeDataGrid grid, Action action, RoutedEventArgs args)
        {
            Visual source = args.Source as Visual;

            if (source == null || source.FindAncestorOfType<TreeDataGridRow>(true) == null)
                return;

            action();
        }
    }
}
