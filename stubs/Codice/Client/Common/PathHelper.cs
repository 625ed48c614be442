// Stands in for the client library's comparison of item names as the file system does it:
// ignoring case on Windows and macOS, exactly elsewhere.
using System;
using System.Runtime.InteropServices;

namespace Codice.Client.Common
{
    public static class PathHelper
    {
        public static bool IsSameName(string name, string other)
        {
            bool bIgnoreCase = !RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

            return string.Equals(name, other,
                bIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
