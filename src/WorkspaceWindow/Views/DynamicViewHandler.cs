/*
 * Builds the workspace window's on-demand views (pending changes, changesets, shelves, locks,
 * repository browsing, linked tasks, history, annotate and method history), registers each one
 * under its ViewType, and then displays it. Overlapped views are registered first and then passed
 * to OverlappedView.ShowOverlappedView. Side-pane views go through ShowNewSplitView, which
 * disposes the split view's previous subview before installing the new one. The shelves and locks
 * views get a callback that undoes their registration, so each RegisterView has a matching
 * UnregisterView. One static DynamicViewSplitterPositions instance is shared by the changesets and
 * annotate views and by UnregisterParentView.
 */
using System;

using Avalonia.Controls;
using Avalonia.Input;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;

using static PlasticAvalonia.Preferences.PreferencesWindow;
using PlasticAvalonia.Ui;
using AppUiFramework.Help;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;
using Codice.Client.Common.FsNodeReaders;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;
using PlasticAvalonia.WorkspaceWindow.Views.History;
using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory;
using PlasticAvalonia.WorkspaceWindow.Views.Annotate;
using PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.IssueTrackers;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// Stateless apart from the shared splitter positions, so every method can be called from
    /// anywhere that holds the needed collaborators.
    /// </summary>
    internal class DynamicViewHandler
    {
        /// <summary>
        /// Builds the view through PendingChangesView.BuildDynamicView, registers it with the
        /// window's workspace view and shows it as an overlapped view. The view is returned so the
        /// caller can keep a reference to it.
        /// </summary>
        internal static PendingChangesView ShowDynamicPendingChangesView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            OverlappedView overlappedView,
            string autosaveName,
            bool bShouldBeRefreshed,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            INewChangesInWk newChangesInWk,
            IPendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            IUpdatePendingChanges updatePendingChanges,
            HelpPanel helpPanel,
            NotifyStatusBar notifyStatusBar,
            IWindowHandler windowHandler)
        {
            PendingChangesView result = PendingChangesView.BuildDynamicView(
                wkInfo,
                window,
                switcher,
                mergeViewLauncher,
                bShouldBeRefreshed,
                guiHelpEvents,
                openedCodeReviewWindows,
                newChangesInWk,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                updatePendingChanges,
                helpPanel,
                notifyStatusBar,
                overlappedView,
                windowHandler);

            // Registration comes before ShowOverlappedView, so the workspace view already knows
            // about the view when it appears.
            window.WorkspacePanel.WorkspaceView.RegisterView(
                ViewType.PendingChangesView,
                result,
                result);

            overlappedView.ShowOverlappedView(result);

            return result;
        }

        internal static void ShowChangesetsDynamicView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            OverlappedView overlappedView,
            string autosaveName,
            BranchInfo branchInfo,
            RepositorySpec repSpec,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            NotifyStatusBar notifyStatusBar)
        {
            // The query picks the changesets of a single branch in a single repository. For a
            // branch named /main it reads find changeset where branch='/main' on repository '...',
            // and the repository part is the string form of repSpec.
            string spec = string.Format(
            "find changeset where branch='{0}' on repository '{1}'", branchInfo.BranchName, repSpec);

            // The view receives the query together with the shared splitter positions and the bare
            // branch name.
            ChangesetsView result = new ChangesetsView(
                wkInfo,
                window,
                switcher,
                mergeViewLauncher,
                spec,
                mSplitterPositions,
                branchInfo.BranchName,
                guiHelpEvents,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                openedCodeReviewWindows,
                mergeRequestWindowLauncher,
                notifyStatusBar,
                overlappedView);

            window.WorkspacePanel.WorkspaceView.RegisterView(
                ViewType.ChangesetsView,
                result,
                result);

            overlappedView.ShowOverlappedView(result);
        }

        internal static ShelvesView ShowShelvesDynamicView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            ShelvesView.IDiffViewContainer diffViewContainer,
            IMergeViewLauncher mergeViewLauncher,
            PlasticSplitView splitview,
            IWindowHandler preferencesWindowHandler,
            string autosaveName,
            NotifyStatusBar notifyStatusBar,
            InputElement pendingChangesView,
            Action onCloseAction)
        {
            // Unlike the other builders, this one takes the controller, updater, connection,
            // operation handler and the three change updaters from the window's own workspace
            // view, not from parameters.
            ShelvesView result = ShelvesView.BuildForPlastic(
                wkInfo,
                window,
                diffViewContainer,
                window.WorkspacePanel.WorkspaceView, // controller
                window.WorkspacePanel.WorkspaceView, // updater
                window.WorkspacePanel.WorkspaceView, // cmConnection
                mergeViewLauncher,
                window.WorkspacePanel.WorkspaceView.OperationHandler,
                window.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                window.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                window.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                notifyStatusBar,
                pendingChangesView,
                splitview,
                preferencesWindowHandler,
                onCloseAction,
                delegate(ShelvesView shelvesView) {
                    // Undoes the RegisterView call below, under the same ViewType. The ShelvesView
                    // decides when to invoke it.
                    window.WorkspacePanel.WorkspaceView.UnregisterView(
                        ViewType.ShelvesView, shelvesView, shelvesView);
                });

            window.WorkspacePanel.WorkspaceView.RegisterView(
                ViewType.ShelvesView, result, result);

            // The shelves view opens in the split view's side pane with an initial proportion of
            // 0.3 and a minimum width of 375. Whatever subview was there before is hidden and
            // disposed first.
            ShowNewSplitView(splitview, result, 0.3, 375);

            return result;
        }

        internal static LocksView ShowLocksDynamicView(
            RepositorySpec repSpec,
            PlasticWindow window,
            PlasticSplitView splitview,
            IRefreshView refreshView,
            Action onOpenAction,
            Action onCloseAction,
            NotifyStatusBar notifyStatusBar,
            GuiHelpEvents guiHelpEvents,
            HelpPanel helpPanel)
        {
            // The locks view gets the same unregister-on-close pattern as the shelves view, here
            // passed as a constructor delegate.
            LocksView result = new LocksView(
                repSpec,
                notifyStatusBar,
                refreshView,
                onOpenAction,
                onCloseAction,
                delegate(LocksView locksView) {
                    window.WorkspacePanel.WorkspaceView.UnregisterView(
                        ViewType.LocksView, locksView, locksView); },
                helpPanel,
                true); // isDynamicView

            window.WorkspacePanel.WorkspaceView.RegisterView(
                ViewType.LocksView, result, result);

            // Uses the same side-pane sizing as the shelves view: a proportion of 0.3 and a
            // minimum width of 375.
            ShowNewSplitView(splitview, result, 0.3, 375);

            return result;
        }

        internal static void ShowBrowseRepositoryView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            RepositorySpec repSpec,
            OverlappedView overlappedView,
            long changesetId,
            string autosaveName,
            NotifyStatusBar notifyStatusBar)
        {
            // Opens the repository tree at the given changeset and shows it as an overlapped view
            // after registering it.
            BrowseRepositoryView result = new BrowseRepositoryView(
                wkInfo,
                window,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                repSpec,
                changesetId,
                overlappedView,
                notifyStatusBar);

            window.WorkspacePanel.WorkspaceView.RegisterView(
                ViewType.BrowseRepositoryView, result, result);

            overlappedView.ShowOverlappedView(result);
        }

        /// <summary>
        /// The caller builds the view; this method only registers it and places it in the side
        /// pane. Because the defaults are used, the proportion is 1, the minimum width is 0 and the
        /// width is -1.
        /// </summary>
        internal static void ShowLinkedTasksView(
            LinkedTasksView linkedTasksView,
            PlasticSplitView splitView,
            PlasticWindow window)
        {
            window.WorkspacePanel.WorkspaceView.RegisterView(
                ViewType.LinkedTasksView,
                linkedTasksView,
                linkedTasksView);

            ShowNewSplitView(splitView, linkedTasksView);
        }

        /// <summary>
        /// Forwards to the shared splitter positions, whose UnregisterSplitter has an empty body,
        /// so this call has no effect.
        /// </summary>
        internal static void UnregisterParentView(PlasticSplitView parent)
        {
            mSplitterPositions.UnregisterSplitter(parent);
        }

        /// <summary>
        /// Swaps the side pane of a split view in a fixed order: the old subview is hidden,
        /// disposed if it is IDisposable, replaced, and then the new view is shown. Callers that
        /// omit the sizing arguments get a proportion of 1, a minimum width of 0 and a width of -1.
        /// </summary>
        static void ShowNewSplitView(
            PlasticSplitView container,
            Panel newView,
            double initialProportion = 1,
            int minWidth = 0,
            double width = -1)
        {
            container.HideSubview();

            var view = container.GetSubview();

            // Only subviews that implement IDisposable are disposed. Others are simply replaced,
            // and an empty pane skips this step.
            if (view != null
                && view is IDisposable)
                ((IDisposable)view).Dispose();

            container.SetSubview(
                newView, initialProportion, minWidth, width);

            // The new view is shown only after SetSubview has installed it with its sizing.
            container.ShowSubview();
        }

        /// <summary>
        /// Creation and registration are delegated to CreateAndRegisterHistoryView, and the
        /// resulting control is shown as an overlapped view.
        /// </summary>
        internal static void ShowHistoryDynamicView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Avalonia.Controls.Window window,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IWorkspaceWindow workspaceWindow,
            OverlappedView overlappedView,
            RevisionInfo revInfo,
            string name,
            string cmPath,
            NotifyStatusBar notifyStatusBar)
        {
             Control result = CreateAndRegisterHistoryView(
                wkInfo, repSpec, window,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                refreshView,
                registerDiffWindows,
                workspaceWindow,
                overlappedView,
                revInfo,
                name,
                cmPath,
                notifyStatusBar);

            overlappedView.ShowOverlappedView(result);
        }

        /// <summary>
        /// Registration goes through the IWorkspaceWindow argument, not window.WorkspacePanel,
        /// because the window here is a plain Avalonia Window.
        /// </summary>
        internal static void ShowAnnotateDynamicView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Avalonia.Controls.Window window,
            OverlappedView overlappedView,
            string autosaveName,
            RevisionInfo revInfo,
            string cmPath,
            NotifyStatusBar notifyStatusBar,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            AnnotateView result = new AnnotateView(
                wkInfo,
                window,
                repSpec,
                overlappedView,
                revInfo,
                cmPath,
                mSplitterPositions,
                notifyStatusBar,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                refreshView,
                registerDiffWindows);

            // When workspaceWindow is null, registration is skipped but the view is still shown
            // below.
            workspaceWindow?.RegisterView(
                ViewType.AnnotateView,
                result,
                result,
                null);

            overlappedView.ShowOverlappedView(result);
        }

        /// <summary>
        /// The line and column numbers and the local path are passed straight to the view together
        /// with the revision and the repository path.
        /// </summary>
        internal static void ShowMethodHistoryDynamicView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Avalonia.Controls.Window window,
            OverlappedView overlappedView,
            RevisionInfo revInfo,
            string cmPath,
            string localPath,
            int lineNumber,
            int columnNumber,
            NotifyStatusBar notifyStatusBar,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow)
        {
            MethodHistoryView result = new MethodHistoryView(
                wkInfo,
                repSpec,
                window,
                revInfo,
                cmPath,
                localPath,
                lineNumber,
                columnNumber,
                notifyStatusBar,
                overlappedView,
                registerDiffWindows,
                refreshView,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow);

            // As with annotate, a null workspaceWindow skips registration without stopping the
            // view from being shown.
            workspaceWindow?.RegisterView(
                ViewType.MethodHistoryView,
                result,
                result,
                null);

            overlappedView.ShowOverlappedView(result);
        }

        /// <summary>
        /// Returns the view typed as Control, because ShowHistoryDynamicView only needs to display
        /// it.
        /// </summary>
        static Control CreateAndRegisterHistoryView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Avalonia.Controls.Window window,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IWorkspaceWindow workspaceWindow,
            OverlappedView overlappedView,
            RevisionInfo revInfo,
            string name,
            string cmPath,
            NotifyStatusBar notifyStatusBar)
        {
            HistoryView result = new HistoryView(
                wkInfo,
                repSpec,
                window,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                refreshView,
                registerDiffWindows,
                workspaceWindow,
                revInfo,
                name,
                cmPath,
                notifyStatusBar,
                overlappedView);

            // A null workspaceWindow leaves the history view unregistered, but it is still
            // returned.
            workspaceWindow?.RegisterView(
                ViewType.HistoryView,
                result,
                result,
                null);

            return result;
        }

        /// <summary>
        /// A single instance shared by all calls for the lifetime of the process.
        /// </summary>
        static readonly DynamicViewSplitterPositions mSplitterPositions =
            new DynamicViewSplitterPositions();
    }
}
