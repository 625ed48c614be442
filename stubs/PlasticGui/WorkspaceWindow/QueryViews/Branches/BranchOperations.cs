// Stand-in for the GUI library's branch operations: the branches a branch comes from.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public partial class BranchOperations
    {
        public static List<BranchInfo> GetAncestorBranches(RepositorySpec repSpec, BranchInfo branch)
        {
            return StandInServer.Reviews.GetAncestorBranches(repSpec, branch.Id);
        }
    }
}
