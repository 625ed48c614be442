// Stands in for the UI framework's notice bar inside a view: its content and a close button that
// runs the given action and removes the bar.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

namespace AppUiFramework.Controls.Notifications
{
    public class NotificationControl : Border
    {
        public object Content
        {
            get { return mContent.Content; }
            set { mContent.Content = value; }
        }

        public NotificationControl(NotificationType type, Action onCloseAction)
        {
            mOnCloseAction = onCloseAction;

            Background = ThemeBrushes.GetBrush(type == NotificationType.Error ?
                ThemeBrushes.Name.ApplicationBackgroundError :
                ThemeBrushes.Name.InfoAreaBackground);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Border);
            Padding = new Thickness(10, 5);

            Button closeButton = Buttons.CreateLinkLabel("x");
            closeButton.VerticalAlignment = VerticalAlignment.Center;
            closeButton.Click += CloseButton_Click;

            mContent = new ContentControl();

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Right);
            panel.Children.Add(closeButton);
            panel.Children.Add(mContent);
            Child = panel;
        }

        void CloseButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            Panel parent = Parent as Panel;
            if (parent != null)
                parent.Children.Remove(this);

            Exceptions.EventExceptionsCatcher.Run(mOnCloseAction);
        }

        readonly ContentControl mContent;
        readonly Action mOnCloseAction;
    }
}
