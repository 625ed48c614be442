// Stands in for the UI framework's named font sizes of the theme.
namespace AppUiFramework.Theme
{
    public static class ThemeFontSizes
    {
        public enum Name
        {
            ExtraSmall,
            Smaller,
            Small,
            DefaultSmall,
            SmallText,
            Changeset,
            Normal,
            normal = Normal,
            Standard,
            RegularText,
            Size,
            Action,
            ButtonGroup,
            MenuItemInput,
            Medium,
            HeadlineBigger,
            Huge
        }

        public static double GetFontSize(Name name)
        {
            switch (name)
            {
                case Name.ExtraSmall:
                    return 10;
                case Name.Smaller:
                    return 11;
                case Name.Small:
                case Name.DefaultSmall:
                case Name.SmallText:
                case Name.Changeset:
                    return 12;
                case Name.Medium:
                    return 15;
                case Name.HeadlineBigger:
                    return 20;
                case Name.Huge:
                    return 28;
                default:
                    return 13;
            }
        }
    }
}
