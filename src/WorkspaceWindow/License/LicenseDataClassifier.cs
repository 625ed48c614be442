/*
 * Turns the license data into a notification kind and then into the Avalonia panel that shows it.
 * GetLicenseNotificationControl first calls GetLicenseNotification and then switches on the result
 * to build one panel. Each panel gets the notification control, and the trial panels also get the
 * remaining days. A result of None, or any unmatched value, yields null, meaning no panel is
 * shown.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using PlasticAvalonia.WorkspaceWindow.License.Notification;
using Avalonia.Controls;
using PlasticGui;
using PlasticGui.WorkspaceWindow.License;

namespace PlasticAvalonia.WorkspaceWindow.License
{
    internal static class LicenseDataClassifier
    {
        internal static Control GetLicenseNotificationControl(
            global::Codice.CM.Common.LicenseData data,
            Window window,
            WorkspaceLicenseNotification.INotificationControl notificationPanel,
            string server)
        {
            // A null data value is classified as ServerUnavailable, so the branches below that
            // read data only run with non-null data.
            LicenseNotification licenseNotification = GetLicenseNotification(data);

            switch (licenseNotification)
            {
                case LicenseNotification.None:
                    return null;
                case LicenseNotification.ServerUnavailable:
                    return new NoServerConnectionPanel(notificationPanel);
                case LicenseNotification.ExpiredLicense:
                    return new ExpiredLicenseNotificationPanel(notificationPanel);
                case LicenseNotification.Trial:
                    // Reaching Trial means data passed the null check, so calling
                    // GetRemainingDaysForUser and reading Edition here is reached only with a real
                    // object.
                    return new TrialNotificationPanel(
                        data.GetRemainingDaysForUser(),
                        (global::Codice.CM.Common.Edition)data.Edition,
                        window,
                        notificationPanel,
                        server);
                case LicenseNotification.ExtendedTrial:
                    return new ExtendedTrialNotificationPanel(notificationPanel, data.GetRemainingDaysForUser());
                default:
                    return null;
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins, so an expired commercial license is
        /// reported as ExpiredLicense, not None.
        /// </summary>
        internal static LicenseNotification GetLicenseNotification(global::Codice.CM.Common.LicenseData data)
        {
            if (data == null)
                return LicenseNotification.ServerUnavailable;

            if (data.IsExpired())
                return LicenseNotification.ExpiredLicense;

            if (data.IsCommercialLicense())
                return LicenseNotification.None;

            if (data.IsBuiltinTrialLicense())
                return LicenseNotification.Trial;

            // An extended trial only raises a notification once it is expiring soon; otherwise it
            // falls through to None.
            if (data.IsExtendedTrialLicense() && data.IsExpiringSoon())
                return LicenseNotification.ExtendedTrial;

            return LicenseNotification.None;
        }

        internal enum LicenseNotification
        {
            None,
            ExpiredLicense,
            Trial,
            ExtendedTrial,
            ServerUnavailable
        }
    }

}
