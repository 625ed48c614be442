// Stands in for the GUI library's data of a workspace to create: name, folder and repository.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public class WorkspaceCreationData
    {
        public bool Result { get; set; }
        public string WorkspaceName { get; set; }
        public string WorkspacePath { get; set; }
        public RepositorySpec RepSpec { get; set; }
    }
}
