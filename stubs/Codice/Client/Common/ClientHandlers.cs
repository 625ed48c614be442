// Stand-in for the client library's start-up registration of its server handlers: here the
// in-process stand-in server, whose data folder is made ready (servers themselves are not made).
using System.IO;

namespace Codice.Client.Common
{
    public static class ClientHandlers
    {
        public static void Register()
        {
            Directory.CreateDirectory(StandInServer.Store.GetServersDirectory());
        }
    }
}
