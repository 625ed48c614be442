// Stand-in for the GUI library's licence poller: asks the workspace's server for its licence on
// the thread pool, now and then every few minutes, and tells the listeners on the UI thread.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.License
{
    public class LicenseUpdater : IDisposable
    {
        public interface ILicenseListener
        {
            void Update(LicenseData licenseData, string server);
        }

        public LicenseUpdater(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public void AddListener(ILicenseListener listener)
        {
            mListeners.Add(listener);
        }

        public void Start()
        {
            mTimer = ThreadWaiter.GetTimer(UPDATE_INTERVAL_MS, Update);
            mTimer.Start();
            Update();
        }

        public void Dispose()
        {
            mbIsDisposed = true;

            if (mTimer != null)
                mTimer.Stop();
        }

        void Update()
        {
            string server = null;
            LicenseData licenseData = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    server = Plastic.API.GetRepositorySpec(mWkInfo).Server;
                    licenseData = StandInServer.License.Get(server);
                },
                delegate
                {
                    if (mbIsDisposed)
                        return;

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.LogException("LicenseUpdater", waiter.Exception);
                        return;
                    }

                    foreach (ILicenseListener listener in mListeners)
                        listener.Update(licenseData, server);
                });
        }

        IPlasticTimer mTimer;
        bool mbIsDisposed;

        readonly WorkspaceInfo mWkInfo;
        readonly List<ILicenseListener> mListeners = new List<ILicenseListener>();

        const int UPDATE_INTERVAL_MS = 10 * 60 * 1000;
    }
}
