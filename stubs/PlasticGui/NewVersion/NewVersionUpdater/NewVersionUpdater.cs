// Stand-in for the GUI library's new-version checker. It contacts no server: the setting file
// newversion.conf in the user config folder may name a release file on this machine, whose first
// line is the latest version and second line its installer; with no setting nothing new is found.
using System;
using System.IO;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticGui.NewVersion.NewVersionUpdater
{
    public class NewVersionUpdater : INewVersionUpdater, IDisposable
    {
        public event Action NewVersionFound;

        public string NewVersion { get; private set; }
        public string InstallerPath { get; private set; }

        // The web API is not asked: it is offline.
        public NewVersionUpdater(IPlasticWebRestApi restApi, IPlasticTimerBuilder timerBuilder)
        {
            mTimerBuilder = timerBuilder;
        }

        public void Start()
        {
            mTimer = mTimerBuilder.GetTimer(CHECK_INTERVAL_MS, CheckNow);
            mTimer.Start();
            CheckNow();
        }

        public void CheckNow()
        {
            string[] release = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => release = ReadRelease(),
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        mLog.WarnFormat("Can't check for a new version: {0}", waiter.Exception.Message);
                        return;
                    }

                    Version latest;
                    if (release == null || !Version.TryParse(release[0], out latest) ||
                        latest <= ApplicationVersion.GetExecutingAssemblyVersion())
                        return;

                    NewVersion = release[0];
                    InstallerPath = release[1];
                    NewVersionFound?.Invoke();
                });
        }

        void IDisposable.Dispose()
        {
            mTimer?.Stop();
        }

        static string[] ReadRelease()
        {
            string setting = UserConfigFolder.GetConfigFile(SETTING_FILE);

            if (!File.Exists(setting))
                return null;

            string releaseFile = File.ReadAllText(setting).Trim();

            if (!File.Exists(releaseFile))
                return null;

            string[] lines = File.ReadAllLines(releaseFile);
            return lines.Length < 2 ? null : new[] { lines[0].Trim(), lines[1].Trim() };
        }

        IPlasticTimer mTimer;

        readonly IPlasticTimerBuilder mTimerBuilder;

        const string SETTING_FILE = "newversion.conf";
        const int CHECK_INTERVAL_MS = 60 * 60 * 1000;

        static readonly ILog mLog = LogManager.GetLogger("NewVersionUpdater");
    }
}
