// Stand-in for the client library's HTTP connection setup: more parallel connections per host and
// no "100-continue" round trip.
using System.Net;

namespace Codice.Client.Common.Connection
{
    public static class ServicePointConfigurator
    {
        public static void ConfigureServicePoint()
        {
#pragma warning disable SYSLIB0014
            ServicePointManager.DefaultConnectionLimit = CONNECTION_LIMIT;
            ServicePointManager.Expect100Continue = false;
#pragma warning restore SYSLIB0014
        }

        const int CONNECTION_LIMIT = 20;
    }
}
