// Stands in for the GUI library's new-version notices: a version the updater finds is offered in
// the menu; downloading it shows progress, then offers to install it, which runs the installer and
// closes the program.
using System;
using System.Diagnostics;

using Codice.Client.Common.Threading;

using CodiceApp;
using PlasticGui.NewVersion.NewVersionUpdater;

namespace PlasticGui.NewVersion
{
    public class NewVersionNotificationLogic : IDisposable
    {
        public interface IApplicationCloser
        {
            bool Close();
        }

        public interface IPushNotification
        {
            void ShowForUpdate();
            void ShowForInstall(Action installNewVersionAction);
            void Hide();
            void NotifyDownloadNewVersionStarted();
        }

        public interface IDownloadProgress
        {
            void ShowProgress(int percent);
            void Hide();
        }

        // What is started again once the installer has run.
        public enum AppToStartAfterUpgrade
        {
            None
        }

        public bool IsDownloading { get; private set; }

        public NewVersionNotificationLogic(
            IPushNotification pushNotification,
            IDownloadProgress downloadProgress,
            IApplicationCloser applicationCloser,
            INewVersionUpdater newVersionUpdater,
            AppToStartAfterUpgrade appToStartAfterUpgrade,
            DownloadTask downloadTask)
        {
            mPushNotification = pushNotification;
            mDownloadProgress = downloadProgress;
            mApplicationCloser = applicationCloser;
            mNewVersionUpdater = newVersionUpdater;
            mDownloadTask = downloadTask;

            mNewVersionUpdater.NewVersionFound += NewVersionFound;
        }

        public void DownloadNewVersion()
        {
            if (IsDownloading || mNewVersionUpdater.NewVersion == null)
                return;

            IsDownloading = true;
            mPushNotification.NotifyDownloadNewVersionStarted();

            string installer = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => installer = mDownloadTask.Download(
                    mNewVersionUpdater.InstallerPath,
                    percent => GuiProgress(percent)),
                () =>
                {
                    IsDownloading = false;
                    mDownloadProgress.Hide();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mPushNotification.ShowForInstall(() => Install(installer));
                });
        }

        public void Dispose()
        {
            mNewVersionUpdater.NewVersionFound -= NewVersionFound;
        }

        void NewVersionFound()
        {
            if (!IsDownloading)
                mPushNotification.ShowForUpdate();
        }

        void GuiProgress(int percent)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() => mDownloadProgress.ShowProgress(percent));
        }

        void Install(string installer)
        {
            if (!mApplicationCloser.Close())
                return;

            mPushNotification.Hide();
            Process.Start(new ProcessStartInfo(installer) { UseShellExecute = true });
        }

        readonly IPushNotification mPushNotification;
        readonly IDownloadProgress mDownloadProgress;
        readonly IApplicationCloser mApplicationCloser;
        readonly INewVersionUpdater mNewVersionUpdater;
        readonly DownloadTask mDownloadTask;
    }
}
