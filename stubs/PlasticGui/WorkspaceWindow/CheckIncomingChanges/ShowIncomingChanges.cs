// Stand-in for the GUI library's opening of the incoming changes: a merge from the head of the
// workspace's branch on the stand-in server, launched as coming from the notification bar.
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Merge;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.CheckIncomingChanges
{
    public static class ShowIncomingChanges
    {
        public static void FromNotificationBar(WorkspaceInfo wkInfo, IMergeViewLauncher mergeViewLauncher)
        {
            RepositorySpec repSpec = Workspaces.GetRepositorySpec(wkInfo);
            BranchInfo branch = Repository.GetBranch(
                Store.Load(repSpec), Workspaces.GetMetadata(wkInfo).BranchName);

            mergeViewLauncher.MergeFrom(
                repSpec, branch, EnumMergeType.Merge, ShowIncomingChangesFrom.NotificationBar, false);
        }
    }
}
