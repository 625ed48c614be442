// Stand-in for the GUI library's merge request creation: what the create dialog gathered, the
// default title for a branch, and the creation itself on the server, after which the views are
// refreshed and the new merge request's window opens.
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public class MergeRequestCreationData
    {
        public BranchInfo SourceBranch { get; set; }
        public BranchInfo DestinationBranch { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<SEID> Reviewers { get; set; }
        public bool IsDraft { get; set; }
    }

    public static class BuildReviewInfo
    {
        public static class GetTitle
        {
            public static string FromBranch(BranchInfo branch, bool addPrefix)
            {
                string name = branch.Name.Substring(branch.Name.LastIndexOf('/') + 1);

                if (!addPrefix)
                    return name;

                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeRequestTitleFromBranch, name);
            }
        }
    }

    public static class CreateMergeRequest
    {
        public static void Run(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            MergeRequestCreationData data,
            IWorkspaceWindow workspaceWindow,
            IProgressControls progressControls,
            ILaunchCodeReviewWindow launcher)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreatingMergeRequest));

            ReviewInfo review = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(() =>
            {
                review = StandInServer.Reviews.Create(
                    repSpec,
                    data.Title,
                    data.Description,
                    ObjectType.Branch,
                    data.SourceBranch.Id,
                    data.DestinationBranch.Id,
                    true,
                    data.IsDraft ? MergeRequestStatus.Draft : MergeRequestStatus.Open,
                    data.Reviewers);
            },
            () =>
            {
                progressControls.HideProgress();

                if (waiter.Exception != null)
                {
                    progressControls.ShowError(waiter.Exception.Message);
                    return;
                }

                if (workspaceWindow != null)
                {
                    workspaceWindow.RefreshView(ViewType.MergeRequestsView);
                    workspaceWindow.RefreshView(ViewType.BranchesView);
                }

                launcher.Show(wkInfo, repSpec, review, data.SourceBranch, false);
            });
        }
    }
}
