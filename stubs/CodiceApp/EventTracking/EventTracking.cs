// Stand-in for the app library's usage tracking setup: with no web API to send through tracking is
// off (no scheduler); with one, the scheduler sends nothing, the stand-in is offline.
namespace CodiceApp.EventTracking
{
    public static class EventTracking
    {
        public static EventSenderScheduler Configure(
            EventSender.IRestApi restApi, ApplicationIdentifier application, string platform)
        {
            if (restApi == null)
                return null;

            return new EventSenderScheduler(application, platform);
        }
    }
}
