// Stand-in for the app library's platform tag of usage events.
using System.Runtime.InteropServices;

namespace CodiceApp.EventTracking
{
    public static class IdentifyEventPlatform
    {
        public static string Get()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return "windows";

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return "macos";

            return "linux";
        }
    }
}
