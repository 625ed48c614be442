// Stands in for the UI framework's user avatar: a circle in the user's colour with the initials
// of the name (a square for a group), and a mark for administrators.
using System;
using System.Globalization;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.Controls
{
    public class AvatarImage : Control
    {
        public static readonly StyledProperty<string> UserNameProperty =
            AvaloniaProperty.Register<AvatarImage, string>(nameof(UserName));

        public string UserName
        {
            get { return GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        public bool IsGroup
        {
            get { return mbIsGroup; }
            set { mbIsGroup = value; InvalidateVisual(); }
        }

        public bool IsAdmin
        {
            get { return mbIsAdmin; }
            set { mbIsAdmin = value; InvalidateVisual(); }
        }

        // A ring of this width around the avatar; none when 0.
        public double BorderThickness
        {
            get { return mBorderThickness; }
            set { mBorderThickness = value; InvalidateVisual(); }
        }

        static AvatarImage()
        {
            AffectsRender<AvatarImage>(UserNameProperty);
        }

        public AvatarImage()
        {
            Width = DEFAULT_SIZE;
            Height = DEFAULT_SIZE;
        }

        /// <summary>
        /// The first letters of the first two words of the name ("jane.doe@x" gives "JD").
        /// </summary>
        public static string GetInitials(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
                return string.Empty;

            string name = userName.Split('@')[0];
            string[] words = name.Split(new[] { ' ', '.', '_', '-' }, StringSplitOptions.RemoveEmptyEntries);

            return string.Concat(words.Take(2).Select(word => char.ToUpperInvariant(word[0])));
        }

        public override void Render(DrawingContext context)
        {
            Rect bounds = new Rect(Bounds.Size);
            double size = Math.Min(bounds.Width, bounds.Height);

            if (size <= 0)
                return;

            Rect square = new Rect(
                (bounds.Width - size) / 2, (bounds.Height - size) / 2, size, size);
            IBrush background = ThemeBrushes.GetAvatarBrush(UserName);

            Pen border = mBorderThickness > 0 ? new Pen(Brushes.White, mBorderThickness) : null;

            if (mbIsGroup)
                context.DrawRectangle(background, border, square, size / 5, size / 5);
            else
                context.DrawEllipse(background, border, square.Center, size / 2, size / 2);

            FormattedText initials = new FormattedText(
                GetInitials(UserName),
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                Typeface.Default,
                size * 0.4,
                Brushes.White);

            context.DrawText(initials, new Point(
                square.Center.X - initials.Width / 2,
                square.Center.Y - initials.Height / 2));

            if (mbIsAdmin)
            {
                context.DrawEllipse(
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.Accent), null,
                    square.BottomRight - new Vector(size / 6, size / 6), size / 6, size / 6);
            }
        }

        bool mbIsGroup;
        bool mbIsAdmin;
        double mBorderThickness;

        const double DEFAULT_SIZE = 24;
    }
}
