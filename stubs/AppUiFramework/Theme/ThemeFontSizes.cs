// Stands in for the UI framework's theme font sizes, by name.
namespace AppUiFramework.Theme
{
    public static class ThemeFontSizes
    {
        public enum Name
        {
            Action,
            ButtonGroup,
            Changeset,
            Changeset_ContributorFontSize,
            DefaultSmall,
            ExtraSmall,
            HeadlineBigger,
            Huge,
            Medium,
            MenuItemInput,
            Normal,
            normal = Normal,
            RegularText,
            Size,
            Size3,
            Small,
            SmallText,
            Smaller,
            Standard
        }

        public static double GetFontSize(Name name)
        {
            switch (name)
            {
                case Name.Huge: return 24;
                case Name.HeadlineBigger: return 18;
                case Name.Size3: return 16;
                case Name.Medium: return 14;
                case Name.Small:
                case Name.SmallText:
                case Name.DefaultSmall:
                case Name.Changeset:
                case Name.Changeset_ContributorFontSize:
                    return 11;
                case Name.Smaller: return 10;
                case Name.ExtraSmall: return 9;
                default: return 12;
            }
        }
    }
}
