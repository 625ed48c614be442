/*
 * Builds the smart-locks discovery panel for the workspace's repository and, unless the user has
 * already dismissed it, wraps it in a bottom-aligned information notification added to the given
 * content panel. The panel is returned in both cases, so the caller always holds a reference to
 * it. Closing the notification disposes the panel and saves the dismissal to the GUI config file.
 * That saved flag makes every later Build skip the notification.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Locks;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;
using AppUiFramework.Controls.Notifications;
using Avalonia;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items
{
    internal class NewSmartLocksNotification
    {
        internal static DiscoverNewSmartLocksPanel Build(
            Panel content, WorkspaceInfo wkInfo)
        {
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);

            DiscoverNewSmartLocksPanel discoverPanel =
                new DiscoverNewSmartLocksPanel(repSpec);

            // The dismissal check runs before anything is added, so a dismissed notification
            // leaves the content panel untouched.
            if (NotificationSettings.SmartLocks.IsNotificationDismissed(PlasticGuiConfig.GetConfigFile()))
                return discoverPanel;

            content.Children.Add(BuildNotificationControl(discoverPanel));

            return discoverPanel;
        }

        static NotificationControl BuildNotificationControl(
            DiscoverNewSmartLocksPanel panel)
        {
            // The close callback runs when the notification is dismissed; dispose comes first,
            // then the flag is persisted so it survives restarts.
            NotificationControl notification = new NotificationControl(
                Avalonia.Controls.Notifications.NotificationType.Information,
                () =>
                {
                    panel.Dispose();
                    panel = null;
                    NotificationSettings.SmartLocks.SaveIsNotificationDismissed(
                        PlasticGuiConfig.GetConfigFile(), true);
                });

            notification.VerticalAlignment = VerticalAlignment.Bottom;
            // Only the top border is drawn, which separates the bottom-docked notification from
            // the content above it.
            notification.BorderThickness = new Thickness(0, 1, 0, 0);
            notification.Content = panel;     

            return notification;
        }
    }
}
