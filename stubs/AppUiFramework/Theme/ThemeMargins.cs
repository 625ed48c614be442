// Stands in for the UI framework's theme margins, by name.
using Avalonia;

namespace AppUiFramework.Theme
{
    public static class ThemeMargins
    {
        public enum Name
        {
            Large,
            Tooltip,
            Window
        }

        // Room around a popup for its shadow.
        public static Thickness GetMargin(Name name)
        {
            switch (name)
            {
                case Name.Large: return new Thickness(12);
                case Name.Window: return new Thickness(16);
                default: return new Thickness(8);
            }
        }
    }
}
