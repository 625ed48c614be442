/*
 * Checks LicenseDataClassifier's choice of notification for license data in a fixed order of
 * checks, the banner level an extended trial gets from its days left, and the banner and level for
 * an expired license. Data builds LicenseData whose expiry is a number of days from today, and
 * NotificationControl keeps the last level set on it.
 */
using System;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Xunit;

using Codice.CM.Common;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.License;
using PlasticAvalonia.WorkspaceWindow.License.Notification;

using LicenseNotification = PlasticAvalonia.WorkspaceWindow.License.LicenseDataClassifier.LicenseNotification;

namespace PlasticAvalonia.Tests.License
{
    public class LicenseDataClassifierTests
    {
        [Fact]
        public void ChecksRunInOrder()
        {
            // No license data at all is taken as the server being unavailable.
            Assert.Equal(LicenseNotification.ServerUnavailable,
                LicenseDataClassifier.GetLicenseNotification(null));

            // Expiry is checked before the commercial check.
            Assert.Equal(LicenseNotification.ExpiredLicense,
                LicenseDataClassifier.GetLicenseNotification(Data(-1, commercial: true)));

            // A commercial license 3 days from expiry gets no banner even with the built-in trial
            // flag set, so the commercial check comes before the trial checks.
            Assert.Equal(LicenseNotification.None,
                LicenseDataClassifier.GetLicenseNotification(Data(3, commercial: true, builtinTrial: true)));

            // A built-in trial with 20 days left still gets the trial banner.
            Assert.Equal(LicenseNotification.Trial,
                LicenseDataClassifier.GetLicenseNotification(Data(20, builtinTrial: true)));

            // An extended trial with 3 days left gets its banner.
            Assert.Equal(LicenseNotification.ExtendedTrial,
                LicenseDataClassifier.GetLicenseNotification(Data(3, extendedTrial: true)));

            // An extended trial far from its end gets no banner.
            Assert.Equal(LicenseNotification.None,
                LicenseDataClassifier.GetLicenseNotification(Data(300, extendedTrial: true)));
        }

        /// <summary>
        /// The cases pin the boundaries: 11 days give Info, 10 and 6 give Warning, and 5 gives
        /// Error.
        /// </summary>
        [AvaloniaTheory]
        [InlineData(11, "Info")]
        [InlineData(10, "Warning")]
        [InlineData(6, "Warning")]
        [InlineData(5, "Error")]
        public void ExtendedTrialBannerLevelFollowsTheDaysLeft(int daysLeft, string expected)
        {
            NotificationControl control = new NotificationControl();

            // Building the panel alone must set the level on the control.
            ExtendedTrialNotificationPanel panel = new ExtendedTrialNotificationPanel(control, daysLeft);

            // Level is nullable; if it was never set, ToString gives an empty string and the
            // assertion fails instead of throwing.
            Assert.Equal(expected, control.Level.ToString());
        }

        [AvaloniaFact]
        public void ExpiredLicenseGetsTheErrorBanner()
        {
            NotificationControl control = new NotificationControl();

            Control banner = LicenseDataClassifier.GetLicenseNotificationControl(
                Data(-1, commercial: true), new Window(), control, "localhost");

            Assert.IsType<ExpiredLicenseNotificationPanel>(banner);
            Assert.Equal(WorkspaceLicenseNotification.NotificationLevel.Error, control.Level);
        }

        /// <summary>
        /// Negative days put the expiry in the past, for example -1 is yesterday.
        /// </summary>
        static LicenseData Data(
            int daysLeft,
            bool commercial = false,
            bool builtinTrial = false,
            bool extendedTrial = false)
        {
            return new LicenseData
            {
                ExpirationDate = DateTime.Today.AddDays(daysLeft),
                bIsCommercial = commercial,
                bIsBuiltinTrial = builtinTrial,
                bIsExtendedTrial = extendedTrial
            };
        }

        /// <summary>
        /// Keeps the last level passed in; Hide does nothing.
        /// </summary>
        class NotificationControl : WorkspaceLicenseNotification.INotificationControl
        {
            internal WorkspaceLicenseNotification.NotificationLevel? Level;

            public void Hide()
            {
            }

            public void UpdateNotificationLevel(WorkspaceLicenseNotification.NotificationLevel level)
            {
                Level = level;
            }
        }
    }
}
