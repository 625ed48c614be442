// Stands in for the UI framework's theme shadows, by name.
using Avalonia.Media;

namespace AppUiFramework.Theme
{
    public static class ThemeBoxShadows
    {
        public enum Name
        {
            Main,
            Smallest,
            Tooltip
        }

        public static BoxShadows GetBoxShadows(Name name)
        {
            switch (name)
            {
                case Name.Smallest: return BoxShadows.Parse("0 1 3 0 #30000000");
                case Name.Main: return BoxShadows.Parse("0 4 16 0 #40000000");
                default: return BoxShadows.Parse("0 2 8 0 #40000000");
            }
        }
    }
}
