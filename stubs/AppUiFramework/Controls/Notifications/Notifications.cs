// Stands in for the UI framework's window notifications: short messages that pop up in a corner
// of the window and go away by themselves.
using System;

using Avalonia.Controls;
using Avalonia.Controls.Notifications;

namespace AppUiFramework.Controls.Notifications
{
    public static class Notifications
    {
        public enum IconType
        {
            Information,
            Success,
            Warning,
            Error
        }

        public static INotification Create(string message, IconType iconType)
        {
            return new Notification(null, message, ToNotificationType(iconType), TimeSpan.FromSeconds(DURATION_SECONDS));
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
    }

    public class WindowNotificationControl : WindowNotificationManager
    {
        protected override Type StyleKeyOverride { get { return typeof(WindowNotificationManager); } }

        public WindowNotificationControl(TopLevel host) : base(host)
        {
            Position = NotificationPosition.BottomRight;
        }
    }
}
