// Stands in for the UI framework's theme font sizes: the sizes the theme names, in pixels.
namespace AppUiFramework.Theme
{
    public static class ThemeFontSizes
    {
        public enum Name
        {
            ExtraSmall,
            Smaller,
            Small,
            SmallText,
            DefaultSmall,
            Standard,
            Normal,
            RegularText,
            MenuItemInput,
            ButtonGroup,
            Medium,
            HeadlineBigger,
            Huge
        }

        public static double GetFontSize(Name name)
        {
            switch (name)
            {
                case Name.ExtraSmall: return 9;
                case Name.Smaller: return 10;
                case Name.Small:
                case Name.SmallText:
                case Name.DefaultSmall: return 11;
                case Name.Medium: return 14;
                case Name.HeadlineBigger: return 18;
                case Name.Huge: return 16;
                default: return 12;
            }
        }
    }
}
