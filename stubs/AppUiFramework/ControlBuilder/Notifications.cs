// Stands in for the UI framework's notifications: short messages that pop up in a corner of the
// window, and the pieces of an in-window notice (a row with an icon, texts and links).
using System;

using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Notifications
    {
        public enum IconType
        {
            Information,
            Success,
            Warning,
            Error,
            Info = Information
        }

        public static INotification Create(string message, IconType iconType)
        {
            return new Notification(null, message, ToNotificationType(iconType), TimeSpan.FromSeconds(DURATION_SECONDS));
        }

        public static Panel CreateContainerPanel()
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.VerticalAlignment = VerticalAlignment.Center;
            result.Spacing = 4;
            return result;
        }

        public static Control CreateIcon(IconType iconType)
        {
            Image result = CreateImage();
            result.Source = PlasticImages.GetImage(GetImageName(iconType));
            result.Width = ICON_SIZE;
            result.Height = ICON_SIZE;
            return result;
        }

        public static Image CreateImage()
        {
            Image result = new Image();
            result.VerticalAlignment = VerticalAlignment.Center;
            return result;
        }

        public static TextBlock CreateTextBlock(string text)
        {
            return TextBlocks.CreateTextBlock(text);
        }

        public static TextBlock CreateLinkTextBlock(string text)
        {
            TextBlock result = TextBlocks.CreateTextBlock(text);
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Accent);
            result.TextDecorations = TextDecorations.Underline;
            return result;
        }

        public static Button CreateLinkLabel(string text)
        {
            return Buttons.CreateLinkLabel(text);
        }

        static PlasticImages.Name GetImageName(IconType iconType)
        {
            switch (iconType)
            {
                case IconType.Warning:
                    return PlasticImages.Name.IconWarning;
                case IconType.Error:
                    return PlasticImages.Name.IcoNotificationError;
                default:
                    return PlasticImages.Name.InformationCircleSmall;
            }
        }

        static NotificationType ToNotificationType(IconType iconType)
        {
            switch (iconType)
            {
                case IconType.Success:
                    return NotificationType.Success;
                case IconType.Warning:
                    return NotificationType.Warning;
                case IconType.Error:
                    return NotificationType.Error;
                default:
                    return NotificationType.Information;
            }
        }

        const int DURATION_SECONDS = 4;
        const int ICON_SIZE = 16;
    }
}
