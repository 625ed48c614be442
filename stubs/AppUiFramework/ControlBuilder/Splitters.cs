// Stands in for the UI framework's grid splitters.
using Avalonia.Controls;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Splitters
    {
        public static GridSplitter CreateVerticalSplitter()
        {
            GridSplitter result = new GridSplitter();
            result.Width = SPLITTER_SIZE;
            result.ResizeDirection = GridResizeDirection.Columns;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Separator);
            return result;
        }

        public static GridSplitter CreateHorizontalSplitter()
        {
            GridSplitter result = new GridSplitter();
            result.Height = SPLITTER_SIZE;
            result.ResizeDirection = GridResizeDirection.Rows;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Separator);
            return result;
        }

        const double SPLITTER_SIZE = 4;
    }
}
