/*
 * Opens code review windows and refreshes the code reviews view for the rest of the workspace
 * window. There are two ways to build it: Create draws every workspace-bound dependency from a
 * parent PlasticWindow's workspace view, and CreateForPlasticLink leaves them null and supplies a
 * window handler instead. Show builds a CodeReviewWindow from the stored dependencies and passes
 * the launcher itself in, so the window can call back into it. LaunchCodeReview sends link
 * parameters through CodeReviewsOperations.Open, which is also given this launcher. Refresh
 * reaches the code reviews view only when a workspace window exists.
 */
using Avalonia.Controls;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using PlasticAvalonia.UI;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.LaunchCodeReviewWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.QueryViews.CodeReviews;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview
{
    internal class CodeReviewWindowLauncher :
        ILaunchCodeReviewWindow, IRefreshableView, ILauncher
    {
        /// <summary>
        /// Used when a review is opened from a link with no workspace. All five workspace-bound
        /// dependencies are null, and a new OpenedCodeReviewWindows is created, so the windows
        /// opened here are tracked apart from any other instance. This is the only factory that
        /// sets a window handler.
        /// </summary>
        public static CodeReviewWindowLauncher CreateForPlasticLink(
            WindowHandler windowHandler,
            GuiHelpEvents guiHelpEvents)
        {
            return new CodeReviewWindowLauncher(
                null,
                null,
                null,
                null,
                null,
                guiHelpEvents,
                new OpenedCodeReviewWindows(),
                windowHandler);
        }

        /// <summary>
        /// The parent's workspace view fills three roles at once: workspace window, refresh view
        /// and diff-window registrar. The two change updaters are read from that same view. The
        /// window handler is null, so Show never assigns a main window for windows opened this way.
        /// </summary>
        public static CodeReviewWindowLauncher Create(
            PlasticWindow parentWindow,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            IWorkspaceWindow workspaceWindow = parentWindow.WorkspacePanel.WorkspaceView;

            return new CodeReviewWindowLauncher(
                workspaceWindow,
                parentWindow.WorkspacePanel.WorkspaceView.NewIncomingChangesUpdater,
                parentWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                parentWindow.WorkspacePanel.WorkspaceView,
                parentWindow.WorkspacePanel.WorkspaceView,
                guiHelpEvents,
                openedCodeReviewWindows,
                null);
        }

        public CodeReviewWindowLauncher(
            IWorkspaceWindow workspaceWindow,
            INewIncomingChangesUpdater newIncomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            WindowHandler windowHandler)
        {
            mWorkspaceWindow = workspaceWindow;
            mNewIncomingChangesUpdater = newIncomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;
            mGuiHelpEvents = guiHelpEvents;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mWindowHandler = windowHandler;
        }

        /// <summary>
        /// Each call builds and shows a new CodeReviewWindow and records a feature-use event for
        /// the repository first. The launcher passes itself into the window along with every stored
        /// dependency, so in the link case the window receives nulls for all of them.
        /// </summary>
        void ILaunchCodeReviewWindow.Show(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ReviewInfo reviewInfo,
            RepObjectInfo repObjectInfo,
            bool bShowReviewChangesTab)
        {
            TrackFeatureUseEvent.For(repSpec, "code review 2");

            CodeReviewWindow codeReviewWindow = new CodeReviewWindow(
                wkInfo,
                repSpec,
                reviewInfo,
                mOpenedCodeReviewWindows,
                repObjectInfo,
                new BranchResolver(),
                this,
                mRefreshView,
                mRegisterDiffWindows,
                mNewIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                mGuiHelpEvents);

            codeReviewWindow.Show();

            // The changes tab is selected only after Show has displayed the window.
            if (bShowReviewChangesTab)
                codeReviewWindow.ShowReviewChangesTab();

            // Only CreateForPlasticLink supplies a handler. Here the new window is handed to
            // SetMainWindowIfNotSet.
            if (mWindowHandler == null)
                return;

            mWindowHandler.SetMainWindowIfNotSet(codeReviewWindow);
        }

        /// <summary>
        /// The boolean passed to Open is true only when the requested tab is Changes. For example,
        /// a link asking for any other tab opens the review without selecting the changes tab. The
        /// launcher goes in as the last argument.
        /// </summary>
        void ILauncher.LaunchCodeReview(
            LaunchCodeReviewParameters.WindowParameters crParams)
        {
            CodeReviewsOperations.Open(
                crParams.RepSpec,
                crParams.ReviewInfo,
                crParams.ReviewTab == LaunchCodeReviewParameters.ReviewTab.Changes,
                null,
                null,
                this);
        }

        /// <summary>
        /// The null-conditional call matters because the link-launch path has no workspace window,
        /// so there Refresh does nothing.
        /// </summary>
        void IRefreshableView.Refresh()
        {
            mWorkspaceWindow?.RefreshView(ViewType.CodeReviewsView);
        }

        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly INewIncomingChangesUpdater mNewIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IRefreshView mRefreshView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        /// <summary>
        /// Stored through the DiffWindowLauncher.IWindowHandler type although the constructor
        /// receives a WindowHandler. It is null when the launcher comes from Create.
        /// </summary>
        readonly DiffWindowLauncher.IWindowHandler mWindowHandler;
    }
}
