// Stands in for the UI framework's bordered container factory.
using Avalonia;
using Avalonia.Controls;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Borders
    {
        public static Border CreateBorder(Control child, Thickness thickness)
        {
            Border result = new Border();
            result.Child = child;
            result.BorderThickness = thickness;
            result.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Border);
            return result;
        }
    }
}
