// Stand-in for the client library's platform check.
using System;

namespace Codice.Utils
{
    public static class PlatformIdentifier
    {
        public static bool IsMac()
        {
            return OperatingSystem.IsMacOS();
        }

        public static bool IsWindows()
        {
            return OperatingSystem.IsWindows();
        }
    }
}
