// Stands in for the UI framework's window notification area: short messages that pop up in a
// corner of the window and go away by themselves (built by ControlBuilder.Notifications).
using System;

using Avalonia.Controls;
using Avalonia.Controls.Notifications;

namespace AppUiFramework.Controls.Notifications
{
    public class WindowNotificationControl : WindowNotificationManager
    {
        protected override Type StyleKeyOverride { get { return typeof(WindowNotificationManager); } }

        public WindowNotificationControl(TopLevel host) : base(host)
        {
            Position = NotificationPosition.BottomRight;
        }
    }
}
