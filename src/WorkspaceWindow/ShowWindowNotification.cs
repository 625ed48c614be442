/*
 * Static helpers that show an information notification with a localized message in a window's
 * notification control. There is one helper each for a completed workspace update, check-in and
 * undo. Each method does nothing when the control is null, so callers may pass one that was never
 * created.
 */
using Avalonia.Controls.Notifications;

using PlasticGui;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls.Notifications;

namespace PlasticAvalonia.WorkspaceWindow
{
    public static class ShowWindowNotification
    {
        public static void ForWorkspaceUpdateCompleted(
            WindowNotificationControl notificationControl)
        {
            // A null control makes the call a no-op rather than an error; the same check guards
            // the other two methods.
            if (notificationControl == null)
                return;

            // Builds the notification with the information icon type and hands it to the control,
            // which decides how it is displayed.
            notificationControl.Show(
                Notifications.Create(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.WorkspaceUpdateCompletedNotification),
                    Notifications.IconType.Information));
        }

        public static void ForCheckinCompleted(
            WindowNotificationControl notificationControl)
        {
            if (notificationControl == null)
                return;

            notificationControl.Show(
                Notifications.Create(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CheckinSuccessfulNotification),
                    Notifications.IconType.Information));
        }

        public static void ForUndoCompleted(
            WindowNotificationControl notificationControl)
        {
            if (notificationControl == null)
                return;

            notificationControl.Show(
                Notifications.Create(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.UndoCompletedNotification),
                    Notifications.IconType.Information));
        }
    }
}
