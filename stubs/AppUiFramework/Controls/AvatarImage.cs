// Stands in for the UI framework's user avatar: with no pictures to load, a round badge with
// the user's initial (or a group mark) in a colour taken from the name.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace AppUiFramework.Controls
{
    public class AvatarImage : Border
    {
        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; Redraw(); }
        }

        public bool IsGroup
        {
            get { return mbIsGroup; }
            set { mbIsGroup = value; Redraw(); }
        }

        public bool IsAdmin { get; set; }

        public AvatarImage()
        {
            mInitial = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Brushes.White,
                FontSize = 10
            };
            Child = mInitial;
            ClipToBounds = true;
            Redraw();
        }

        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            base.OnSizeChanged(e);
            CornerRadius = new CornerRadius(e.NewSize.Width / 2);
        }

        void Redraw()
        {
            string name = mUserName ?? string.Empty;
            mInitial.Text = mbIsGroup ? "#" :
                (name.Length > 0 ? char.ToUpperInvariant(name[0]).ToString() : string.Empty);

            uint hash = 2166136261;
            foreach (char c in name)
                hash = (hash ^ c) * 16777619;

            Background = new SolidColorBrush(Color.FromRgb(
                (byte)(64 + (hash & 0x7F)),
                (byte)(64 + ((hash >> 8) & 0x7F)),
                (byte)(64 + ((hash >> 16) & 0x7F))));
        }

        string mUserName;
        bool mbIsGroup;
        readonly TextBlock mInitial;
    }
}
