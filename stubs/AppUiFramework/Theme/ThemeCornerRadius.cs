// Stands in for the UI framework's named corner radii.
using Avalonia;

namespace AppUiFramework.Theme
{
    public static class ThemeCornerRadius
    {
        public enum Name
        {
            Comment,
            CommentsBadge,
            CornerL0,
            Default,
            Full,
            Main,
            Medium,
            MergeRequestCommentBorder,
            None,
            Normal,
            Panel,
            Rounded0,
            Secondary,
            Small,
            SmallCornerRadius,
            Tiny,
            Tooltip,
        }

        public static CornerRadius GetCornerRadius(Name name)
        {
            switch (name)
            {
                case Name.None:
                    return new CornerRadius(0);
                case Name.Tiny:
                    return new CornerRadius(2);
                case Name.Small:
                case Name.SmallCornerRadius:
                    return new CornerRadius(3);
                case Name.Medium:
                case Name.Panel:
                case Name.Comment:
                case Name.MergeRequestCommentBorder:
                case Name.CornerL0:
                    return new CornerRadius(6);
                case Name.Rounded0:
                    return new CornerRadius(0);
                case Name.Full:
                case Name.CommentsBadge:
                    return new CornerRadius(999);
                default:
                    return new CornerRadius(4);
            }
        }
    }
}
