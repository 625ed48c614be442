/*
 * Shows how many trial days remain and lets the user sign up for a trial license from a link
 * inside that text. Clicking the link opens a browser sign-up page keyed by a fresh session id,
 * then a background thread polls a trial-license service until that session exists, fetches the
 * license and sends it to the server if the current user is an administrator there. The worker
 * hands its outcome to the UI thread through fields, and the completion callback either hides the
 * notification or restores the link and reports an error or offers to save the license to a file.
 */
using System;
using System.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Utils;

using WindowsGui.View.License;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.Configuration;

using static PlasticAvalonia.WorkspaceWindow.WorkspaceLicenseNotification;

namespace PlasticAvalonia.WorkspaceWindow.License.Notification
{
    internal class TrialNotificationPanel : Panel, IDisposable
    {
        /// <summary>
        /// The remaining day count picks both the message text and the notification level; the
        /// window, edition and server are kept for the click flow.
        /// </summary>
        public TrialNotificationPanel(
            int remainingDays,
            Edition licenseEdition,
            Window window,
            INotificationControl notificationPanel,
            string server)
        {
            mWindow = window;
            mLicenseEdition = licenseEdition;
            mNotificationPanel = notificationPanel;
            mServer = server;

            BuildComponents(remainingDays);
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new Thickness(0, 2, 0, 0);
        }

        /// <summary>
        /// Removes the click handler that CreatateLinkTextPanel registered through the same
        /// catcher.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mLinkButton,
                LinkLabel_LinkClicked);
        }

        /// <summary>
        /// Runs on the background thread. Exceptions are stored in mException rather than thrown,
        /// and the finally block sets mbHasFinished on every path, so FinishRetrieveLicense can
        /// read the outcome.
        /// </summary>
        void DoRetrieveLicense()
        {
            try
            {
                try
                {
                    mRetrievedLicense = RetrieveTrialLicense(
                        mbIsCancelled, mLicenseEdition);

                    if (mbIsCancelled)
                        return;

                    mbSuccessInstallLicense = InstallLicenseOnServer(mRetrievedLicense);
                }
                catch (Exception ex)
                {
                    mException = ex;
                }
            }
            finally
            {
                mbHasFinished = true;
            }
        }

        /// <summary>
        /// Returns false without sending anything when the user is not an administrator on the
        /// server or no license came back, as after a timeout; FinishRetrieveLicense then keeps the
        /// notification visible.
        /// </summary>
        bool InstallLicenseOnServer(byte[] license)
        {
            if (!AdministratorActions.IsCurrentUserAdmin(mServer))
                return false;

            if (license == null)
                return false;

            PlasticGui.Plastic.API.SendLicense(mServer, license);
            return true;
        }

        /// <summary>
        /// Tries to grant administrator rights if they are missing; when that fails it only warns,
        /// and the sign-up still goes ahead, so installation later returns false in
        /// InstallLicenseOnServer.
        /// </summary>
        void EnsureAdministratorPrivileges()
        {
            if (AdministratorActions.IsCurrentUserAdmin(mServer))
                return;

            if (AdministratorActions.TryToMakeUserAdmin(mServer))
                return;

            GuiMessage.ShowWarning(PlasticLocalization.GetString(
                PlasticLocalization.Name.TrialAdministratorPermissionsNeeded));
        }

        /// <summary>
        /// A non-empty URL in the config file overrides the built-in one; either must hold a {0}
        /// placeholder that RetrieveTrialLicense fills with the session id.
        /// </summary>
        static string GetLoginUrl()
        {
            string url = URLUtils.GetUrlFromConfigFile(LOGIN_URL_FILE);

            if (!string.IsNullOrEmpty(url))
                return url;
            else
                return DEFAULT_LOGIN_URL;
        }

        void LinkLabel_LinkClicked(object sender, RoutedEventArgs e)
        {
            EnsureAdministratorPrivileges();

            // Resets the outcome of any earlier attempt so a repeated click starts clean, then
            // swaps the link text for the signing-up message until the attempt ends.
            mException = null;
            mRetrievedLicense = null;
            mbSuccessInstallLicense = false;
            mbHasFinished = false;
            mbIsCancelled = false;
            mSigningUpLabel.IsVisible = true;
            mLinkTextPanel.IsVisible = false;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            // The first delegate runs DoRetrieveLicense off the UI thread; the second runs after
            // it, shows any exception the waiter caught and then updates the panel.
            waiter.Execute(
               () => { DoRetrieveLicense(); },
               () =>
               {
                   if (waiter.Exception != null)
                   {
                       ExceptionsHandler.DisplayException(waiter.Exception);
                   }

                   FinishRetrieveLicense();
               });
        }

        static byte[] RetrieveTrialLicense(
            bool bIsCancelled,
            Edition licenseEdition)
        {
            // The new GUID ties the browser sign-up to this poll: it goes into the login URL and
            // is then the session the service is asked about.
            Guid sessionGUID = Guid.NewGuid();
            OpenBrowser.TryOpen(string.Format(GetLoginUrl(), sessionGUID));

            var client = new TrialLicenseClient();
            try
            {
                int iStartTime = Environment.TickCount;

                // Polls every UPDATE_CHECK_INTERVAL (150 ms) until the session exists, returning
                // null once MAX_WAITING_TIME (600000 ms of Environment.TickCount, ten minutes) has
                // passed, which is about 4000 checks.
                while (!client.IsExistingSession(sessionGUID.ToString()))
                {
                    if (bIsCancelled)
                        return null;

                    if ((Environment.TickCount - iStartTime) >= MAX_WAITING_TIME)
                        return null;

                    Thread.Sleep(UPDATE_CHECK_INTERVAL);
                }

                return client.GetTrialLicense(
                    sessionGUID.ToString(),
                    LicenseEditionTypes.GetEditionString(licenseEdition));
            }
            finally
            {
                // Disposed in finally so the client is released on timeout, success and failure
                // alike.
                client.Dispose();
            }
        }

        /// <summary>
        /// Does nothing unless the worker reached its finally block. On success the whole
        /// notification hides; otherwise the link returns, the window is activated again after the
        /// browser, and either the stored exception is shown or a retrieved but uninstalled
        /// license, such as one for a non-administrator, is offered for saving to a file.
        /// </summary>
        async void FinishRetrieveLicense()
        {
            try
            {
                if (mbHasFinished)
                {
                    if (mbSuccessInstallLicense)
                    {
                        mNotificationPanel.Hide();
                    }
                    else
                    {
                        mLinkTextPanel.IsVisible = true;
                        mSigningUpLabel.IsVisible = false;
                        mWindow.Activate();

                        if (mException != null)
                        {
                            ExceptionsHandler.HandleException(mException);
                        }
                        else if (mRetrievedLicense != null)
                        {
                            await LicenseToFileDumper.DumpLicenseToFileAsync(
                                mRetrievedLicense, mWindow);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void BuildComponents(int remainingDays)
        {
            mSigningUpLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SigningUpMessage));

            mSigningUpLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.AccentButtonForeground);

            mSigningUpLabel.IsVisible = false;

            mLinkTextPanel = CreatateLinkTextPanel(remainingDays);

            Children.Add(mSigningUpLabel);
            Children.Add(mLinkTextPanel);

            mNotificationPanel.UpdateNotificationLevel(GetLevel(remainingDays));
        }

        /// <summary>
        /// Splits the parsed message into text before the link, the link and text after it; with 30
        /// characters, LinkPosition 10 and LinkLength 8, the three parts take characters 0 to 9, 10
        /// to 17 and 18 to 29, each trimmed.
        /// </summary>
        Panel CreatateLinkTextPanel(int remainingDays)
        {
            LinkText linkText = LinkParser.ParseString(
                GetLinkLabelText(remainingDays));

            TextBlock label = TextBlocks.CreateTextBlock(
                linkText.PlainText.Substring(0, linkText.LinkPosition).Trim());

            label.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.AccentButtonForeground);

            label.Margin = new Thickness(0, 0, TEXT_RIGHT_MARGIN, 0);

            mLinkButton = Buttons.CreateUnderlineLinkLabel(
                linkText.PlainText.Substring(
                    linkText.LinkPosition,
                    linkText.LinkLength).Trim());

            mLinkButton.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.AccentButtonForeground);

            mLinkButton.FontWeight = Avalonia.Media.FontWeight.Bold;
            mLinkButton.Tag = linkText.LinkAction;
            mLinkButton.Margin = new Thickness(0, 0, TEXT_RIGHT_MARGIN, 0);

            mEventExceptionsCatcher.SetClickEvent(
                mLinkButton,
                LinkLabel_LinkClicked);

            int iEndPosition = linkText.LinkPosition + linkText.LinkLength;

            TextBlock endLabel = TextBlocks.CreateTextBlock(
                linkText.PlainText.Substring(
                    iEndPosition,
                    linkText.PlainText.Length - iEndPosition).Trim());

            endLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.AccentButtonForeground);

            WrapPanel panel = new WrapPanel();
            panel.Children.Add(label);
            panel.Children.Add(mLinkButton);
            panel.Children.Add(endLabel);

            return panel;
        }

        /// <summary>
        /// 0 means expired and 1 uses the singular message; any other count, negatives included, is
        /// formatted into the plural message.
        /// </summary>
        static string GetLinkLabelText(int remainingDays)
        {
            if (remainingDays == 0)
                return PlasticLocalization.GetString(
                        PlasticLocalization.Name.TrialExpired);

            if (remainingDays == 1)
                return PlasticLocalization.GetString(
                        PlasticLocalization.Name.TrialRemainingDayMessage);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.TrialRemainingDaysMessage,
                remainingDays);
        }

        /// <summary>
        /// More than DAYS_FOR_INFO days gives Info, exactly 3 gives Warning and 2 or fewer gives
        /// Error, so 5 days is Info and 0 is Error.
        /// </summary>
        static NotificationLevel GetLevel(int remainingDays)
        {
            if (remainingDays > DAYS_FOR_INFO)
                return NotificationLevel.Info;

            if (remainingDays > DAYS_FOR_WARNING)
                return NotificationLevel.Warning;

            return NotificationLevel.Error;
        }

        bool mbSuccessInstallLicense;
        byte[] mRetrievedLicense;
        Exception mException;

        Button mLinkButton;
        TextBlock mSigningUpLabel;
        Panel mLinkTextPanel;

        /// <summary>
        /// Volatile because the worker thread writes these and the UI thread reads them.
        /// </summary>
        volatile bool mbHasFinished = false;
        volatile bool mbIsCancelled = false;

        readonly Edition mLicenseEdition;
        readonly string mServer;

        readonly Window mWindow;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly INotificationControl mNotificationPanel;

        const int DAYS_FOR_INFO = 3;
        const int DAYS_FOR_WARNING = 2;

        const int TEXT_RIGHT_MARGIN = 3;

        const int MAX_WAITING_TIME = 600000;
        const int UPDATE_CHECK_INTERVAL = 150;

        const string LOGIN_URL_FILE = "licenselogin.conf";
        const string DEFAULT_LOGIN_URL =
            "https://www.vendor.example/download/account/register?sessionid={0}";
    }
}
