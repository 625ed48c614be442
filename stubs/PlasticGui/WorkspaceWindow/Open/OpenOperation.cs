// Stand-in for the GUI library's open and open-with of workspace files: the desktop's default
// application (xdg-open) or the chosen program, one process per file.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PlasticGui.WorkspaceWindow.Open
{
    public static class OpenOperation
    {
        public static void Open(List<string> paths)
        {
            OpenWith(OPEN_COMMAND, paths);
        }

        /// <summary>
        /// A custom program's own arguments, split at spaces, go before each file.
        /// </summary>
        public static void OpenWith(string exePath, List<string> paths, string args = null)
        {
            foreach (string path in paths)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
                foreach (string arg in (args ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    startInfo.ArgumentList.Add(arg);
                startInfo.ArgumentList.Add(path);
                startInfo.UseShellExecute = false;
                Process.Start(startInfo);
            }
        }

        const string OPEN_COMMAND = "xdg-open";
    }
}
