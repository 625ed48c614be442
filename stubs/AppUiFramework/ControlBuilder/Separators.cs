// Stands in for the UI framework's separator lines.
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Separators
    {
        public static Panel CreateHorizontalSeparator()
        {
            Panel result = new Panel();
            result.Height = 1;
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Separator);
            return result;
        }

        public static Panel CreateVerticalSeparator()
        {
            Panel result = new Panel();
            result.Width = 1;
            result.VerticalAlignment = VerticalAlignment.Stretch;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Separator);
            return result;
        }
    }
}
