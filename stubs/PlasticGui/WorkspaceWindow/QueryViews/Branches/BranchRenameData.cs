// Stands in for the GUI library's answer of the rename-branch dialog.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public class BranchRenameData
    {
        public RepositorySpec RepSpec { get; }
        public BranchInfo BranchInfo { get; }
        public string NewName { get; }
        public bool Result { get; set; }

        public BranchRenameData()
        {
        }

        public BranchRenameData(RepositorySpec repSpec, BranchInfo branchInfo, string newName)
        {
            RepSpec = repSpec;
            BranchInfo = branchInfo;
            NewName = newName;
        }
    }
}
