// Stand-in for the GUI library's link to the lock rules page of a server's web administration,
// opened in the browser.
using Codice.Utils;

namespace PlasticGui.Help.Actions
{
    public static class OpenConfigureLockRulesPage
    {
        public static void Run(string server)
        {
            OpenBrowser.TryOpen(GetUrl(server));
        }

        // the lock rules of the workspace's server
        public static void Run(Codice.CM.Common.WorkspaceInfo wkInfo, IPlasticAPI api)
        {
            Run(api.GetRepositorySpec(wkInfo).Server);
        }

        // The page of the server's web administration, on the server's host.
        internal static string GetUrl(string server)
        {
            return string.Format("https://{0}/lock-rules", server.Split(':')[0]);
        }
    }
}
