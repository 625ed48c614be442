// Stand-in for the GUI library's working object of a workspace: the branch and changeset it is on.
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui
{
    public class WorkingObjectInfo
    {
        public static readonly WorkingObjectInfo Empty = new WorkingObjectInfo();

        public BranchInfo BranchInfo { get; private set; }
        public ChangesetInfo ChangesetInfo { get; private set; }

        public long GetChangesetId()
        {
            return ChangesetInfo == null ? -1 : ChangesetInfo.ChangesetId;
        }

        public static WorkingObjectInfo Calculate(WorkspaceInfo wkInfo)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);
            RepositoryData data = Store.Load(Workspaces.GetRepositorySpec(wkInfo));

            return new WorkingObjectInfo
            {
                BranchInfo = StandInServer.Repository.FindBranch(data, metadata.BranchName),
                ChangesetInfo = data.Changesets.Find(c => c.ChangesetId == metadata.ChangesetId)
            };
        }
    }
}
