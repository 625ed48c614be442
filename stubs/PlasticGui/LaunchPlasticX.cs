// Stands in for the GUI library's start of the full client, and of its companion app, on a workspace.
using System.Diagnostics;

using Codice.CM.Common;

namespace PlasticGui
{
    public static class LaunchPlasticX
    {
        // The full client is this program: started again on the workspace's folder.
        public static void InWorkspace(WorkspaceInfo wkInfo)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(System.Environment.ProcessPath);
            startInfo.ArgumentList.Add(wkInfo.ClientPath);
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }
    }

    public static class LaunchGluonX
    {
        // The companion app is a separate program on the PATH; when it is missing, starting it
        // fails with the system's error.
        public static void InWorkspace(WorkspaceInfo wkInfo)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(COMPANION_PROCESS_NAME);
            startInfo.ArgumentList.Add(wkInfo.ClientPath);
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }

        // The link is handed on as the companion app's argument.
        public static void WithArgs(string plasticLink)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(COMPANION_PROCESS_NAME);
            startInfo.ArgumentList.Add(plasticLink);
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }

        const string COMPANION_PROCESS_NAME = "gluonx";
    }
}
