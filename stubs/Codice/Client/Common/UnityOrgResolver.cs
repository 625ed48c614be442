// Stands in for the client library's cloud organization names in specs: the stand-in server has
// no cloud organizations, so a server is written as it is named.
namespace Codice.Client.Common
{
    public class UnityOrgResolver
    {
        public string ResolveServer(string server)
        {
            return server;
        }
    }
}
