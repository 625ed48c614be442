// Stands in for the UI framework's resizing of a grid's row or column when a panel collapses or
// expands: the stand-in gives the new size at once, then tells the caller it is done.
using System;

using Avalonia.Controls;

namespace AppUiFramework
{
    public static class ControlAnimation
    {
        public static class ForGrid
        {
            public static void ResizeColumn(
                ColumnDefinition column,
                double gridSize,
                double newSize,
                double minSize,
                Control grid,
                Action beforeResize,
                Action afterResize)
            {
                beforeResize?.Invoke();
                column.MinWidth = Math.Min(minSize, newSize);
                column.Width = new GridLength(Math.Min(newSize, gridSize));
                afterResize?.Invoke();
            }

            // The row takes no height.
            public static void MinimizeRow(
                RowDefinition row, Control grid, Action beforeResize, Action afterResize)
            {
                beforeResize?.Invoke();
                row.MinHeight = 0;
                row.Height = new GridLength(0);
                afterResize?.Invoke();
            }

            public static void ResizeRow(
                RowDefinition row,
                double gridSize,
                double newSize,
                double minSize,
                Control grid,
                Action beforeResize,
                Action afterResize)
            {
                beforeResize?.Invoke();
                row.MinHeight = Math.Min(minSize, newSize);
                row.Height = new GridLength(Math.Min(newSize, gridSize));
                afterResize?.Invoke();
            }
        }
    }
}
