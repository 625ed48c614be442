// Stand-in for the client library's lookup of the folder the running program lives in.
using System;

namespace Codice.Utils
{
    public static class ApplicationLocation
    {
        public static string GetAppPath()
        {
            return AppContext.BaseDirectory;
        }
    }
}
