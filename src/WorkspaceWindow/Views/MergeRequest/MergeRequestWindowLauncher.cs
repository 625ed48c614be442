/*
 * Opens code review and merge request windows and reports what kind of review was viewed. The two
 * factories differ in what they wire in: Create passes the workspace view and its updaters, while
 * CreateForPlasticLink gives only help events, the open-window registry and a window handler, with
 * nulls for the rest. Launch requests from links are turned into CodeReviewsOperations.Open calls.
 * Refresh requests go back to the workspace window's code review view.
 */
using Codice.CM.Common;
using Codice.Client.Common.EventTracking;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;

using PlasticAvalonia.WorkspaceWindow.Views.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal class MergeRequestWindowLauncher
        : PlasticGui.WorkspaceWindow.MergeRequest.ILaunchCodeReviewWindow,
          PlasticGui.IRefreshableView,
          PlasticGui.WorkspaceWindow.MergeRequest.LaunchMergeRequestWindow.ILauncher
    {
        /// <summary>
        /// Used when a review is opened from a link with no workspace view; refresh therefore does
        /// nothing, and the window receives nulls for the updaters, diff registration and the
        /// Plastic window.
        /// </summary>
        public static MergeRequestWindowLauncher CreateForPlasticLink(
            WindowHandler windowHandler,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            return new MergeRequestWindowLauncher(
                null,
                null,
                null,
                null,
                null,
                null,
                guiHelpEvents,
                openedCodeReviewWindows,
                windowHandler,
                null);
        }

        public static MergeRequestWindowLauncher Create(
            WorkspaceView workspaceView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            PlasticWindow plasticWindow,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            // The workspace view fills three roles: workspace window, refresh view and diff-window
            // registry.
            return new MergeRequestWindowLauncher(
                workspaceView,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceView,
                workspaceView,
                guiHelpEvents,
                openedCodeReviewWindows,
                plasticWindow.LaunchWindowHandler,
                plasticWindow);
        }

        MergeRequestWindowLauncher(
            IWorkspaceWindow workspaceWindow,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            PlasticGui.IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            LaunchWindow.IWindowHandler windowHandler,
            PlasticWindow plasticWindow)
        {
            mWorkspaceWindow = workspaceWindow;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;
            mGuiHelpEvents = guiHelpEvents;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mWindowHandler = windowHandler;
            mPlasticWindow = plasticWindow;
        }

        /// <summary>
        /// Tracks the view event first, then builds and shows the window. It passes itself as the
        /// refreshable view, so the window can ask for a refresh.
        /// </summary>
        void PlasticGui.WorkspaceWindow.MergeRequest.ILaunchCodeReviewWindow.Show(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ReviewInfo reviewInfo,
            RepObjectInfo repObjectInfo,
            bool bShowReviewChangesTab)
        {
            TrackFeatureUseEvent.For(repSpec, GetViewFeatureUseEvent(reviewInfo));

            MergeRequestWindow mergeRequestWindow = new MergeRequestWindow(
                wkInfo,
                repSpec,
                reviewInfo,
                mOpenedCodeReviewWindows,
                repObjectInfo,
                new Codice.Client.Common.BranchResolver(),
                this,
                mRefreshView,
                mRegisterDiffWindows,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                mGuiHelpEvents,
                mWindowHandler,
                mPlasticWindow);

            // The window is shown before the tab change, so ShowReviewChangesTab acts on a visible
            // window.
            mergeRequestWindow.Show();

            if (bShowReviewChangesTab)
                mergeRequestWindow.ShowReviewChangesTab();

            (mWindowHandler as DiffWindowLauncher.IWindowHandler)?.SetMainWindowIfNotSet(mergeRequestWindow);
        }

        void PlasticGui.WorkspaceWindow.MergeRequest.LaunchMergeRequestWindow.ILauncher.LaunchCodeReview(
            PlasticGui.LaunchCodeReviewParameters.WindowParameters crParams)
        {
            // The changes tab is requested only when ReviewTab is Changes. The workspace is the
            // one among all known workspaces whose repository matches RepSpec.
            CodeReviewsOperations.Open(
                crParams.RepSpec,
                crParams.ReviewInfo,
                crParams.ReviewTab == LaunchCodeReviewParameters.ReviewTab.Changes,
                null,
                GetWorkspaceMatching.RepSpec(Plastic.API.GetAllWorkspaces(), crParams.RepSpec),
                this);
        }

        void PlasticGui.IRefreshableView.Refresh()
        {
            // Does nothing when the launcher was made by CreateForPlasticLink, since there is no
            // workspace window then.
            mWorkspaceWindow?.RefreshView(ViewType.CodeReviewView);
        }

        /// <summary>
        /// Merge request wins over target type. A review with target type Branch counts as a branch
        /// review. Otherwise the sign of TargetId decides: -5 gives "view code review for shelve",
        /// while 12 gives "view code review for changeset".
        /// </summary>
        static string GetViewFeatureUseEvent(ReviewInfo reviewInfo)
        {
            if (reviewInfo.IsMergeRequest)
                return "view merge request";

            if (reviewInfo.TargetType == ObjectType.Branch)
                return "view code review for branch";

            return reviewInfo.TargetId < 0 ?
                "view code review for shelve" :
                "view code review for changeset";
        }

        readonly PlasticGui.IWorkspaceWindow mWorkspaceWindow;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly PlasticGui.IRefreshView mRefreshView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        readonly LaunchWindow.IWindowHandler mWindowHandler;
        readonly PlasticWindow mPlasticWindow;
    }
}
