/*
 * Writes a local release description into the user config folder, opens NewVersionDialog and
 * follows it through download to the install offer. newversion.conf holds the path of release.txt,
 * which holds the version "999.0" and the path of a small installer file. The PushNotification
 * class records what the notification logic asks for, and WaitFor polls until the dialog or the
 * download reaches the state under test.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Avalonia.Headless.XUnit;
using Xunit;

using AppUiFramework.Threading;
using Codice.Utils;
using PlasticAvalonia.NewVersion;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;
using PlasticGui.NewVersion;
using PlasticGui.NewVersion.NewVersionUpdater;

namespace PlasticAvalonia.Tests.Home
{
    [Collection("Home")]
    public class NewVersionDialogTests
    {
        [AvaloniaFact]
        public void ANewerLocalReleaseIsOfferedAndItsDownloadEndsInAnInstallOffer()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // A Guid in the name keeps each run's installer file separate.
                string installer = UserConfigFolder.GetConfigFile("installer-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(installer, "setup");
                string release = UserConfigFolder.GetConfigFile("release.txt");
                // The dialog's explanation must later contain this version, and the second line
                // points at the installer written above.
                File.WriteAllLines(release, new[] { "999.0", installer });
                File.WriteAllText(UserConfigFolder.GetConfigFile("newversion.conf"), release);

                NewVersionUpdater updater = new NewVersionUpdater(null, PlasticTimerBuilder.Get());
                PushNotification push = new PushNotification();
                WindowStatusBar statusBar = WindowStatusBar.CreateForPlasticWorkspaceWindow();
                NewVersionNotificationLogic logic = new NewVersionNotificationLogic(
                    push, statusBar.DownloadNewVersionBar, null, updater,
                    NewVersionNotificationLogic.AppToStartAfterUpgrade.None, CodiceApp.DownloadTask.Get());

                // The task is not awaited; the driver keeps the UI running while WaitFor polls.
                Task shown = NewVersionDialog.ShowAsync(statusBar, logic, updater, driver.Owner);
                NewVersionDialog dialog = driver.GetDialog<NewVersionDialog>();
                DialogDriver.WaitFor(() => dialog.DownloadButton.IsVisible);

                Assert.Contains("999.0", dialog.ExplanationTextBlock.Text);
                Assert.True(push.ShownForUpdate);

                DialogDriver.Click(dialog.DownloadButton);
                // The install action is only handed over once the download has finished, so this
                // waits for the end of the download.
                DialogDriver.WaitFor(() => push.InstallAction != null);

                // After the download the status bar's download bar is expected to be hidden.
                Assert.False(statusBar.DownloadNewVersionBar.IsVisible);
            }
        }

        /// <summary>
        /// Records the update offer and keeps the install action passed in, leaving the other calls
        /// empty.
        /// </summary>
        class PushNotification : NewVersionNotificationLogic.IPushNotification
        {
            internal bool ShownForUpdate;
            internal Action InstallAction;

            public void ShowForUpdate() { ShownForUpdate = true; }
            public void ShowForInstall(Action installNewVersionAction) { InstallAction = installNewVersionAction; }
            public void Hide() { }
            public void NotifyDownloadNewVersionStarted() { }
        }
    }
}
