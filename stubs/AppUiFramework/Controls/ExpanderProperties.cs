// Stands in for the UI framework's expander settings: the background behind an expander's
// content.
using Avalonia.Controls;
using Avalonia.Media;

namespace AppUiFramework.Controls
{
    public static class ExpanderProperties
    {
        public static void SetContentBackground(Expander expander, IBrush brush)
        {
            expander.Background = brush;
        }
    }
}
