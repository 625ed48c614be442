// Stands in for the UI framework's avatar: a coloured circle (a rounded square for a group) with
// the first letter of the user or group name, drawn in code.
using System;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.Controls
{
    public class AvatarImage : Control
    {
        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; InvalidateVisual(); }
        }

        public bool IsAdmin { get; set; }

        public bool IsGroup
        {
            get { return mbIsGroup; }
            set { mbIsGroup = value; InvalidateVisual(); }
        }

        public override void Render(DrawingContext context)
        {
            Rect bounds = new Rect(Bounds.Size);

            if (bounds.Width <= 0 || bounds.Height <= 0)
                return;

            double radius = mbIsGroup ? bounds.Width / 5 : bounds.Width / 2;
            context.DrawRectangle(ThemeBrushes.GetAvatarBrush(mUserName), null, bounds, radius, radius);

            if (string.IsNullOrEmpty(mUserName))
                return;

            FormattedText initial = new FormattedText(
                mUserName.Substring(0, 1).ToUpperInvariant(),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Typeface.Default,
                bounds.Height / 2,
                Brushes.White);

            context.DrawText(initial, new Point(
                (bounds.Width - initial.Width) / 2, (bounds.Height - initial.Height) / 2));
        }

        string mUserName;
        bool mbIsGroup;
    }
}
