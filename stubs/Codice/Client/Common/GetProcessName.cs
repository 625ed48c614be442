// Stands in for the client library's process names: how the running program is started.
using System;
using System.IO;

namespace Codice.Client.Common
{
    public static class GetProcessName
    {
        /// <summary>
        /// The program's executable; with fullPath, the path it runs from.
        /// </summary>
        public static string ForPlasticX(bool fullPath = false)
        {
            string path = Environment.ProcessPath ?? "PlasticAvalonia";
            return fullPath ? path : Path.GetFileNameWithoutExtension(path);
        }
    }
}
