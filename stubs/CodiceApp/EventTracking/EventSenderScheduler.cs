// Stand-in for the app library's scheduler of usage events: offline, so the events of the session
// are only logged as unsent when it ends.
using Codice.LogWrapper;

namespace CodiceApp.EventTracking
{
    public class EventSenderScheduler
    {
        internal EventSenderScheduler(ApplicationIdentifier application, string platform)
        {
            mApplication = application;
            mPlatform = platform;
        }

        public void EndAndSendEvents()
        {
            mLog.DebugFormat("Usage events of {0} ({1}) not sent: offline", mApplication, mPlatform);
        }

        readonly ApplicationIdentifier mApplication;
        readonly string mPlatform;

        static readonly ILog mLog = LogManager.GetLogger("EventSenderScheduler");
    }
}
