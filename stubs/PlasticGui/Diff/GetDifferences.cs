// Stand-in for the GUI library's calculation of a review's differences on the stand-in server:
// what a changeset changed from its parent, and what a branch changed from where it starts.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.Differences;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui.Diff
{
    public interface IGetDifferences
    {
        List<ClientDiff> ForChangeset(RepositorySpec repSpec, ChangesetInfo changeset);
        List<ClientDiff> ForBranch(RepositorySpec repSpec, BranchInfo branch);
    }

    public class GetDifferences : IGetDifferences
    {
        public List<ClientDiff> ForChangeset(RepositorySpec repSpec, ChangesetInfo changeset)
        {
            return Build(repSpec, RepositoryDifferences.Calculate(
                repSpec, changeset.ParentId, changeset.ChangesetId, false));
        }

        public List<ClientDiff> ForBranch(RepositorySpec repSpec, BranchInfo branch)
        {
            return Build(repSpec, RepositoryDifferences.Calculate(
                repSpec, RepositoryDifferences.GetBranchBase(repSpec, branch), branch.Changeset, false));
        }

        static List<ClientDiff> Build(RepositorySpec repSpec, List<FileDifference> differences)
        {
            MountPointWithPath mount = new MountPointWithPath(new MountPoint(repSpec, "/"));
            return differences.Select(d => new ClientDiff(mount, d)).ToList();
        }
    }
}
