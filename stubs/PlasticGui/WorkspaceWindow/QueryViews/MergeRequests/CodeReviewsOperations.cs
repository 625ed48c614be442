// Stand-in for the GUI library's code review operations behind the merge request lists: open a
// review in its window, delete it, switch to its branch, and read what a review is about.
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using PlasticGui.WorkspaceWindow.Update;
using PlasticGui.WorkspaceWindow.Update.SwitchController;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.QueryViews.MergeRequests
{
    public class CodeReviewsOperations
    {
        public CodeReviewsOperations(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher viewSwitcher,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            IApplyShelveReport applyShelveReport,
            IContinueWithPendingChangesQuestionerBuilder continueQuestionerBuilder,
            IShelvePendingChangesQuestionerBuilder shelveQuestionerBuilder,
            IApplyShelveWithConflictsQuestionerBuilder applyShelveQuestionerBuilder,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IEnableSwitchAndShelveFeature enableSwitchAndShelveFeature)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mProgressControls = progressControls;
            mSwitchController = new SwitchController(
                wkInfo, workspaceWindow, updateReport, applyShelveReport,
                continueQuestionerBuilder, shelveQuestionerBuilder, applyShelveQuestionerBuilder,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                viewSwitcher, enableSwitchAndShelveFeature);
        }

        public void Open(RepositorySpec repSpec, ReviewInfo reviewInfo, ILaunchCodeReviewWindow launcher)
        {
            Open(repSpec, reviewInfo, false, null, mWkInfo, launcher);
        }

        // The reviewed object is read from the server when the caller hasn't got it.
        public static void Open(
            RepositorySpec repSpec,
            ReviewInfo reviewInfo,
            bool bShowReviewChangesTab,
            RepObjectInfo repObjectInfo,
            WorkspaceInfo wkInfo,
            ILaunchCodeReviewWindow launcher)
        {
            if (repSpec == null || reviewInfo == null)
                return;

            RepObjectInfo target = repObjectInfo;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    if (target == null)
                        target = ResolveTargetObject(repSpec, reviewInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    launcher.Show(wkInfo, repSpec, reviewInfo, target, bShowReviewChangesTab);
                });
        }

        public void Delete(RepositorySpec repSpec, ReviewInfo reviewInfo)
        {
            if (repSpec == null || reviewInfo == null)
                return;

            if (!GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteReviewTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeleteReviewQuestion, reviewInfo.Title),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton)))
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.DeletingReview,
                () => Repository.DeleteObject(repSpec, reviewInfo.Id),
                () => mWorkspaceWindow.RefreshView(ViewType.CodeReviewsView));
        }

        public void SwitchToBranch(RepositorySpec repSpec, ReviewInfo reviewInfo)
        {
            if (repSpec == null || reviewInfo == null || reviewInfo.TargetType != ObjectType.Branch)
                return;

            BranchInfo branch = null;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.LoadingMessage,
                () => branch = (BranchInfo)ResolveTargetObject(repSpec, reviewInfo),
                () => mSwitchController.SwitchToBranch(
                    repSpec, branch, mProgressControls, null,
                    SwitchController.RefreshOptions.PendingChanges |
                    SwitchController.RefreshOptions.IncomingChanges |
                    SwitchController.RefreshOptions.ShelvedChanges));
        }

        // A branch, a changeset, or a shelve for a negative target id.
        public static RepObjectInfo ResolveTargetObject(RepositorySpec repSpec, ReviewInfo reviewInfo)
        {
            RepositoryData data = Store.Load(repSpec);

            if (reviewInfo.TargetType == ObjectType.Branch)
            {
                BranchInfo branch = data.Branches.FirstOrDefault(b => b.Id == reviewInfo.TargetId);

                if (branch == null)
                    throw new CmClientException("The branch '{0}' does not exist.", reviewInfo.TargetId);

                return branch;
            }

            if (reviewInfo.TargetId < 0)
                return data.Shelves.First(s => s.ChangesetId == -reviewInfo.TargetId);

            return Repository.GetChangeset(data, reviewInfo.TargetId);
        }

        public static string GetSourceName(RepObjectInfo reviewedObject)
        {
            if (reviewedObject is BranchInfo)
                return ((BranchInfo)reviewedObject).Name;

            if (reviewedObject is ChangesetInfo)
                return "cs:" + ((ChangesetInfo)reviewedObject).ChangesetId;

            return string.Empty;
        }

        public static string GetDestinationBranchName(RepositorySpec repSpec, ReviewInfo reviewInfo)
        {
            if (reviewInfo.MergeDestinationBranchId < 0)
                return null;

            BranchInfo branch = Store.Load(repSpec).Branches.FirstOrDefault(
                b => b.Id == reviewInfo.MergeDestinationBranchId);

            return branch == null ? null : branch.Name;
        }

        // null when the review has no description
        public static ConversationComment GetDescription(RepositorySpec repSpec, long reviewId)
        {
            return ConversationComment.FromReviewDescription(Reviews.Get(Store.Load(repSpec), reviewId));
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IProgressControls mProgressControls;
        readonly SwitchController mSwitchController;
    }
}
