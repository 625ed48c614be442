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
                    return new Thickness(DEFAULT / 2);
                default:
                    return new Thickness(DEFAULT / 2, DEFAULT);
            }
        }

        const double DEFAULT = 10;
    }
}
