// Stand-in for the client library's reading of the organization a server belongs to: the part
// before "@" of an "organization@host" server, else the server's host name.
namespace Codice.Client.Common
{
    public static class ServerOrganizationParser
    {
        public static string GetOrganizationFromServer(string server)
        {
            int at = server.IndexOf('@');

            if (at > 0)
                return server.Substring(0, at);

            int colon = server.IndexOf(':');
            return colon > 0 ? server.Substring(0, colon) : server;
        }
    }
}
