// Stand-in for the client library's usage ping loop: every interval it gathers the ping's extra
// information for the current workspace; with no tracking service reachable it only logs it.
using System;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.Common.EventTracking
{
    public class PingEventLoop
    {
        public PingEventLoop(Func<string> getEventExtraInfo)
        {
            mGetEventExtraInfo = getEventExtraInfo;
        }

        public void Start()
        {
            if (mTimer == null)
                mTimer = ThreadWaiter.GetTimer(PING_INTERVAL_MS, Ping);

            mTimer.Start();
        }

        public void Stop()
        {
            if (mTimer != null)
                mTimer.Stop();
        }

        public void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        void Ping()
        {
            mLog.DebugFormat("Ping (offline, not sent) for {0}: {1}",
                mWkInfo == null ? "no workspace" : mWkInfo.ClientPath,
                mGetEventExtraInfo());
        }

        IPlasticTimer mTimer;
        WorkspaceInfo mWkInfo;

        readonly Func<string> mGetEventExtraInfo;

        const int PING_INTERVAL_MS = 10 * 60 * 1000;

        static readonly ILog mLog = LogManager.GetLogger("PingEventLoop");
    }
}
