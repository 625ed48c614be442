// Stand-in for the client library's browser launcher: opens a web page with xdg-open.
using System;
using System.Diagnostics;

using Codice.LogWrapper;

namespace Codice.Utils
{
    public static class OpenBrowser
    {
        public static bool TryOpen(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("xdg-open");
                startInfo.ArgumentList.Add(url);
                startInfo.UseShellExecute = false;
                Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Can't open {0}: {1}", url, ex.Message);
                return false;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("OpenBrowser");
    }
}
