// Stands in for the UI framework's expander factory and its link look.
using Avalonia.Controls;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Expanders
    {
        public static Expander CreateExpander(object content)
        {
            Expander result = new Expander();
            result.Content = content;
            result.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
            return result;
        }

        public static void AddLinkClass(Expander expander)
        {
            expander.Classes.Add("link");
            expander.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Link);
        }
    }
}
