// Stands in for the UI framework's named paddings.
using Avalonia;

namespace AppUiFramework.Theme
{
    public static class ThemePaddings
    {
        public enum Name
        {
            Halved,
            NarrowDuo
        }

        public static Thickness GetPadding(Name name)
        {
            switch (name)
            {
                case Name.Halved:
                    return new Thickness(4, 2);
                default:
                    return new Thickness(2, 1);
            }
        }
    }
}
