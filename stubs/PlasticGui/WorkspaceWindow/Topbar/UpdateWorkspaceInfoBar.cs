// Stands in for the GUI library's workspace info bar updater: the users (one per server profile).
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public class UpdateWorkspaceInfoBar
    {
        public class UserInfo
        {
            public string UserName { get; set; }
            public bool IsAdmin { get; set; }
            public ServerProfile ServerProfile { get; set; }
        }
    }
}
