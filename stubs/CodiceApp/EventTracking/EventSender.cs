// Stand-in for the app library's usage-event sender: the web API it sends through.
namespace CodiceApp.EventTracking
{
    public static class EventSender
    {
        public interface IRestApi
        {
        }
    }
}
