// Stand-in for the GUI library's first ignore rules of a workspace: a workspace with no
// ignore.conf starts from the user's own ignore.conf in the user config folder, when there is one.
using System.IO;

using Codice.CM.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow
{
    public static class InitIgnoredRules
    {
        public static void ForWorkspace(WorkspaceInfo wkInfo)
        {
            string workspaceRules = Path.Combine(wkInfo.ClientPath, IGNORE_FILE);
            string userRules = UserConfigFolder.GetConfigFile(IGNORE_FILE);

            if (File.Exists(workspaceRules) || !File.Exists(userRules))
                return;

            File.Copy(userRules, workspaceRules);
        }

        const string IGNORE_FILE = "ignore.conf";
    }
}
