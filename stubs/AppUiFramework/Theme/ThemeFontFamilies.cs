// Stands in for the UI framework's theme fonts: the font families the theme names, as Avalonia fonts.
using Avalonia.Media;

namespace AppUiFramework.Theme
{
    public static class ThemeFontFamilies
    {
        public enum Name
        {
            Plastic,
            RegularText,
            Overlock,
            Monospace,
            MonospacedFont,
            Consola10,
            Default,
            SegoeUi,
            Text,
            TextRegular
        }

        public static FontFamily GetFontFamily(Name name)
        {
            switch (name)
            {
                case Name.Monospace:
                case Name.MonospacedFont:
                case Name.Consola10:
                    return new FontFamily("monospace");
                default:
                    return FontFamily.Default;
            }
        }
    }
}
