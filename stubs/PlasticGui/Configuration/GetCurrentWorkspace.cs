// Stands in for the GUI library's last opened workspace: saved in plasticgui.conf, read at start.
using Codice.CM.Common;

namespace PlasticGui.Configuration
{
    public static class GetCurrentWorkspace
    {
        // Null when none was saved or its folder is no longer a workspace.
        public static string PathFromConfig()
        {
            return InfoFromConfig()?.ClientPath;
        }

        public static WorkspaceInfo InfoFromConfig()
        {
            string path = PlasticGuiConfig.Get().Configuration.LastOpenedWorkspace;

            if (string.IsNullOrEmpty(path))
                return null;

            return Plastic.API.GetWorkspaceFromPath(path);
        }
    }
}
