// Stands in for the UI framework's status badge: an icon and a text on a rounded background of
// the given colour.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace AppUiFramework.Controls
{
    public class BadgePanel : Border
    {
        public Color Color
        {
            get { return mColor; }
            set
            {
                mColor = value;
                Background = new SolidColorBrush(value, 0.15);
                BorderBrush = new SolidColorBrush(value);
                mText.Foreground = new SolidColorBrush(value);
            }
        }

        public IImage Icon
        {
            get { return mIcon.Source; }
            set { mIcon.Source = value; mIcon.IsVisible = value != null; }
        }

        public string Text
        {
            get { return mText.Text; }
            set { mText.Text = value; }
        }

        public BadgePanel()
        {
            mIcon = new Image { Width = 12, Height = 12, VerticalAlignment = VerticalAlignment.Center };
            mText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontSize = 11 };

            StackPanel content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            content.Children.Add(mIcon);
            content.Children.Add(mText);

            Child = content;
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(10);
            Padding = new Thickness(6, 1);
            HorizontalAlignment = HorizontalAlignment.Left;
        }

        Color mColor;
        readonly Image mIcon;
        readonly TextBlock mText;
    }
}
