// Stand-in for the client's web REST API client: offline, it answers no call; usage events go
// nowhere through it.
using CodiceApp.EventTracking;

namespace Codice.Client.Common.WebApi
{
    public class OfflineWebRestApi : IPlasticWebRestApi, EventSender.IRestApi
    {
    }
}
