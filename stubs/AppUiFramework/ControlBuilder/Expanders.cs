// Stands in for the UI framework's expander styles: a link-like header.
using Avalonia.Controls;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Expanders
    {
        public static void AddLinkClass(Expander expander)
        {
            expander.Classes.Add("link");
            expander.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Link);
        }
    }
}
