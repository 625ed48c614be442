// Stand-in for the client library's server name resolution: the form a server is shown in.
namespace Codice.Client.Common
{
    public static class ResolveServer
    {
        /// <summary>
        /// Servers of the stand-in are plain names; they are shown as typed, without spaces around.
        /// </summary>
        public static string ToDisplayString(string server)
        {
            return server == null ? string.Empty : server.Trim();
        }
    }
}
