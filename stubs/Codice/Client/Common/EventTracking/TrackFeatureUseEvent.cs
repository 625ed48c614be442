// Stand-in for the client library's usage tracking: offline here, so an event is only logged.
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.Common.EventTracking
{
    public static class TrackFeatureUseEvent
    {
        public static void For(RepositorySpec repSpec, string featureName)
        {
            mLog.DebugFormat("Feature used on {0}: {1}", repSpec, featureName);
        }

        public static void For(string organization, string featureName)
        {
            mLog.DebugFormat("Feature used on {0}: {1}", organization, featureName);
        }

        static readonly ILog mLog = LogManager.GetLogger("TrackFeatureUseEvent");
    }
}
