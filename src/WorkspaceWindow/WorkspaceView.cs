/*
 * Builds and connects one workspace's parts: three change updaters tied to topbar controls, the
 * mode and licence notifications, the operation progress handler, and the Sidebar, which swaps
 * views into mViewContainer. Views register into three collections: disposables, refreshable views
 * keyed by ViewType, and working-object views. RefreshView and UpdateTitle walk these collections,
 * and Dispose empties them. The updaters start when the view is built, stop in StopUpdaters or
 * Dispose, and StartUpdaters restarts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.WebApi;

using PlasticAvalonia.Preferences;
using PlasticAvalonia.WorkspaceWindow.Topbar;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.Replication;
using PlasticGui.WorkspaceWindow.Topbar;
using PlasticGui.WorkspaceWindow.Update;

using SidebarPanel = PlasticAvalonia.WorkspaceWindow.Sidebar.Sidebar;

namespace PlasticAvalonia.WorkspaceWindow
{
    /// <summary>
    /// One opened workspace: the client-outdated and licence bars on top, the Sidebar and the view
    /// it shows, the progress panels of running operations, and the checkers of pending, incoming
    /// and shelved changes, which tell the shared topbar. Views register here to be refreshed when an
    /// operation changes the workspace.
    /// </summary>
    internal class WorkspaceView : DockPanel,
        IWorkspaceWindow,
        IRefreshView,
        IRegisterDiffWindows,
        ProgressOperationHandler.IProgressContainer,
        WorkspaceModeNotification.IUpdateAction,
        Ui.NotifyStatusBar.INotify
    {
        internal WorkspaceInfo WkInfo { get { return mWkInfo; } }
        internal SidebarPanel Sidebar { get { return mSidebar; } }
        internal ProgressOperationHandler OperationHandler { get { return mOperationHandler; } }
        internal Panel ProgressPanel { get { return mOperationHandler.ProgressPanel; } }
        internal PendingChangesUpdater PendingChangesUpdater { get { return mPendingChangesUpdater; } }
        internal IncomingChangesUpdater IncomingChangesUpdater { get { return mIncomingChangesUpdater; } }
        internal ShelvedChangesUpdater ShelvedChangesUpdater { get { return mShelvedChangesUpdater; } }
        internal WorkspaceModeNotificationUpdater WkModeNotificationUpdater { get { return mWkModeNotificationUpdater; } }

        internal WorkspaceView(
            PlasticWindow window,
            Topbar.Topbar.IHomeContainer homeContainer,
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            XMergeLauncher.IWindowHandler mergeWindowHandler,
            PreferencesWindow.IWindowHandler preferencesWindowHandler,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            mWindow = window;
            mWkInfo = wkInfo;

            // Each updater is given the topbar control it reports to, so the window's topbar must
            // already exist.
            WorkspaceTopbar topbar = window.WorkspacePanel.WorkspaceTopbar;

            mPendingChangesUpdater = new PendingChangesUpdater(
                wkInfo, topbar.WorkingObjectInfoButton);
            mIncomingChangesUpdater = new IncomingChangesUpdater(
                wkInfo, topbar.IncomingChangesNotificationPanel);
            mShelvedChangesUpdater = new ShelvedChangesUpdater(
                wkInfo, topbar.ShelvedChangesNotificationPanel);

            mModeNotification = WorkspaceModeNotification.BuildForPlastic(this);
            mLicenseNotification = new WorkspaceLicenseNotification(window, wkInfo);
            mWkModeNotificationUpdater = new WorkspaceModeNotificationUpdater(
                wkInfo, mModeNotification);

            // The view passes itself as the progress container, so operation panels end up in
            // mProgressContainer.
            mOperationHandler = new ProgressOperationHandler(wkInfo, this, guiHelpEvents);

            mNewChangesInWk = NewChangesInWk.Build(wkInfo, new BuildWorkspacekIsRelevantNewChange());
            mViewContainer = new Panel();
            mProgressContainer = new StackPanel();

            // The Sidebar gets the same updater instances and mViewContainer, where it places the
            // view it shows.
            mSidebar = new SidebarPanel(
                restApi,
                wkInfo,
                window,
                homeContainer,
                mergeWindowHandler,
                MergeRequestWindowLauncher.Create(
                    this,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    window,
                    guiHelpEvents,
                    openedCodeReviewWindows),
                preferencesWindowHandler,
                guiHelpEvents,
                mNewChangesInWk,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWkModeNotificationUpdater,
                topbar.WorkingObjectInfoButton,
                openedCodeReviewWindows,
                mViewContainer,
                window.StatusBar);

            // Both notification panels are initialized only after the Sidebar exists, because they
            // receive it. The incoming-changes panel gets its own UpdateWorkspaceOperation.
            topbar.IncomingChangesNotificationPanel.Initialize(
                mSidebar,
                BuildUpdateWorkspaceOperation());
            topbar.ShelvedChangesNotificationPanel.Initialize(
                mSidebar, mSidebar, mShelvedChangesUpdater, this);

            BuildComponents();

            // True runs the workspace mode check once before the updaters start.
            StartUpdaters(true);
        }

        internal void ShowView(ViewType viewType)
        {
            mSidebar.SwitchView(viewType);
        }

        internal void ShowItemsView(List<string> pathsToSelect = null)
        {
            mSidebar.ShowItemsView(pathsToSelect);
        }

        /// <summary>
        /// The revision spec names its changeset as "cs:N" (as in "rev:/a.txt#cs:3"); without one
        /// the workspace's changeset is annotated. A path not in that changeset annotates nothing.
        /// </summary>
        internal void ShowAnnotate(string revisionSpec, string cmPath)
        {
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(mWkInfo);

            long changesetId;
            // Takes the text after the last "cs:": "rev:/a.txt#cs:3" gives 3. A null spec, or text
            // that does not parse such as "cs:3x", falls back to the workspace's working
            // changeset.
            int csIndex = revisionSpec == null ? -1 : revisionSpec.LastIndexOf("cs:", StringComparison.Ordinal);
            if (csIndex < 0 || !long.TryParse(revisionSpec.Substring(csIndex + 3), out changesetId))
                changesetId = Plastic.API.GetWorkingChangeset(repSpec, mWkInfo);

            RevisionInfo revInfo = Plastic.API.GetRevisionInfoOnChangeset(repSpec, changesetId, cmPath);

            if (revInfo == null)
                return;

            mSidebar.ShowAnnotateOnItemsView(repSpec, revInfo, cmPath);
        }

        internal void ShowBranchExplorerView(RepObjectInfo objectToShow)
        {
            mSidebar.ShowBranchExplorerView(objectToShow);
        }

        internal void PendingChanges()
        {
            ((IViewSwitcher)mSidebar).ShowPendingChanges();
        }

        internal void UpdateWorkspace()
        {
            // Each update builds a fresh operation from the current updaters and sidebar.
            BuildUpdateWorkspaceOperation().Run(
                UpdateWorkspaceOperation.UpdateType.Workspace, null, null);
        }

        internal void UpdateTitle()
        {
            mWindow.UpdateTitle(mWkInfo);

            WorkspaceTopbar topbar = mWindow.WorkspacePanel.WorkspaceTopbar;
            // The topbar is passed for both parameters.
            UpdateWorkspaceInfoBar.UpdateForWorkspace(mWkInfo, topbar, topbar);

            WorkingObjectInfo workingObjectInfo = WorkingObjectInfo.Calculate(mWkInfo);

            // Iterates a copy, so a view that registers or unregisters during its Refresh does not
            // break the loop.
            foreach (IWorkingObjectRefreshableView view in mWorkingObjectViews.ToList())
                view.Refresh(workingObjectInfo);
        }

        // A view built apart from the sidebar (the merge explanation's diagram) tells its status
        // through the workspace, which shows it in the sidebar's status bar.
        void Ui.NotifyStatusBar.INotify.ShowMessage(ViewType viewType, Ui.NotifyStatusBar.Message message)
        {
            ((Ui.NotifyStatusBar.INotify)mSidebar).ShowMessage(viewType, message);
        }

        public void RegisterView(
            ViewType viewType,
            IDisposable disposable,
            IRefreshableView refreshableView,
            IWorkingObjectRefreshableView workingObjectRefreshableView = null)
        {
            // Duplicates are ignored, so each collection holds an object at most once. Null
            // arguments are skipped.
            if (disposable != null && !mDisposables.Contains(disposable))
                mDisposables.Add(disposable);

            RegisterRefreshableView(viewType, refreshableView);

            if (workingObjectRefreshableView != null &&
                !mWorkingObjectViews.Contains(workingObjectRefreshableView))
                mWorkingObjectViews.Add(workingObjectRefreshableView);
        }

        public void UnregisterView(
            ViewType viewType,
            IDisposable disposable,
            IRefreshableView refreshableView,
            IWorkingObjectRefreshableView workingObjectRefreshableView = null)
        {
            // Removing something never registered does nothing.
            if (disposable != null)
                mDisposables.Remove(disposable);

            UnregisterRefreshableView(viewType, refreshableView);

            if (workingObjectRefreshableView != null)
                mWorkingObjectViews.Remove(workingObjectRefreshableView);
        }

        internal void RegisterRefreshableView(
            ViewType viewType, IRefreshableView refreshableView)
        {
            if (refreshableView == null)
                return;

            List<IRefreshableView> views;
            // A list is created the first time a ViewType registers. It stays in the dictionary
            // even when it becomes empty.
            if (!mRefreshableViews.TryGetValue(viewType, out views))
            {
                views = new List<IRefreshableView>();
                mRefreshableViews.Add(viewType, views);
            }

            if (!views.Contains(refreshableView))
                views.Add(refreshableView);
        }

        internal void UnregisterRefreshableView(
            ViewType viewType, IRefreshableView refreshableView)
        {
            List<IRefreshableView> views;
            // A null view or a type that never registered leaves nothing to remove.
            if (refreshableView == null || !mRefreshableViews.TryGetValue(viewType, out views))
                return;

            views.Remove(refreshableView);
        }

        internal bool HasUnsavedChanges()
        {
            // Only registered disposables that implement IMainMenuActions are asked. A view
            // registered without a disposable is not considered.
            return mDisposables.OfType<MainMenu.IMainMenuActions>().Any(
                view => view.CanPerformAction(MainMenuAction.SaveChanges));
        }

        internal void HandleUnsavedChanges(out bool cancel)
        {
            cancel = false;

            // Stops at the first pending changes view that declines and sets cancel. Views after
            // it are not asked. Views of other types that can save are passed over.
            foreach (MainMenu.IMainMenuActions view in mDisposables.OfType<MainMenu.IMainMenuActions>())
            {
                if (!view.CanPerformAction(MainMenuAction.SaveChanges))
                    continue;

                Views.PendingChanges.PendingChangesView pendingChangesView =
                    view as Views.PendingChanges.PendingChangesView;

                if (pendingChangesView != null && !pendingChangesView.HandleUnsavedChanges())
                {
                    cancel = true;
                    return;
                }
            }
        }

        internal bool HasRunningOperation()
        {
            return mOperationHandler.IsOperationInProgress();
        }

        internal bool HasWorkspaceOperationInProgress()
        {
            return mOperationHandler.IsOperationInProgress();
        }

        internal bool IsOperationInProgress()
        {
            return mOperationHandler.IsOperationInProgress();
        }

        internal void OnPlasticWindowActivated()
        {
            // When the window is activated, incoming and shelved changes are checked with the
            // current time and the pending changes views are refreshed.
            mIncomingChangesUpdater.Update(DateTime.Now);
            mShelvedChangesUpdater.Update(DateTime.Now);
            mSidebar.RefreshPendingChangesViews();
        }

        internal void OnPlasticWindowDeactivated()
        {
        }

        internal void StopUpdaters()
        {
            mPendingChangesUpdater.Stop();
            mIncomingChangesUpdater.Stop();
            mShelvedChangesUpdater.Stop();
        }

        internal void Dispose(bool isWindowClosing)
        {
            // The updaters stop before the notifications, sidebar and registered views are
            // disposed.
            StopUpdaters();

            mModeNotification.Dispose();
            mLicenseNotification.Dispose();
            mSidebar.Dispose();

            // Iterates a copy, because disposing a view may call UnregisterView and change the
            // list.
            foreach (IDisposable disposable in mDisposables.ToList())
                disposable.Dispose();

            mDisposables.Clear();
            mRefreshableViews.Clear();
            mWorkingObjectViews.Clear();

            // Diff windows are closed only when the whole window closes. Otherwise they stay open
            // and stay in mDiffWindows.
            foreach (Window diffWindow in mDiffWindows.ToList())
            {
                if (isWindowClosing)
                    diffWindow.Close();
            }
        }

        /// <summary>
        /// A view brought back from the background has its workspace mode checked already.
        /// </summary>
        internal void StartUpdaters(bool bCheckWorkspaceMode)
        {
            if (bCheckWorkspaceMode)
                mWkModeNotificationUpdater.Update();

            // The pending, incoming and shelved updaters are started in the same order
            // StopUpdaters stops them.
            mPendingChangesUpdater.Start();
            mIncomingChangesUpdater.Start();
            mShelvedChangesUpdater.Start();
        }

        UpdateWorkspaceOperation BuildUpdateWorkspaceOperation()
        {
            // The Sidebar fills two of the parameters. UpdateReport gets the window so the report
            // can be shown over it.
            return new UpdateWorkspaceOperation(
                mWkInfo,
                this,
                mSidebar,
                mSidebar,
                new UpdateReport(mWindow),
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWkModeNotificationUpdater);
        }

        void IWorkspaceWindow.UpdateTitle()
        {
            UpdateTitle();
        }

        void IWorkspaceWindow.RefreshView(ViewType viewType)
        {
            // the sidebar registers the merge requests view as the code reviews view it stands for
            if (viewType == ViewType.MergeRequestsView)
                viewType = ViewType.CodeReviewsView;

            // A type with no registered views refreshes nothing.
            List<IRefreshableView> views;
            if (!mRefreshableViews.TryGetValue(viewType, out views))
                return;

            // A copy is iterated, so a refresh that registers or unregisters views is safe for the
            // loop.
            foreach (IRefreshableView view in views.ToList())
                view.Refresh();
        }

        void IWorkspaceWindow.ShowReplicationProgress(IReplicationOperation replicationOperation)
        {
            mOperationHandler.ShowReplicationProgressPanel(
                mWindow.RestApi, mWindow, replicationOperation);
        }

        void IWorkspaceWindow.RefreshReplicationProgress(
            BranchReplicationData replicationData,
            ReplicationStatus replicationStatus,
            int current,
            int total)
        {
            mOperationHandler.RefreshReplicationProgress(
                replicationData, replicationStatus, current, total);
        }

        void IWorkspaceWindow.EndReplicationProgress(ReplicationStatus replicationStatus)
        {
            mOperationHandler.EndReplicationProgress(replicationStatus);
        }

        void IWorkspaceWindow.ShowProgress(IProgressOperation progressOperation)
        {
            mOperationHandler.ShowProgress(progressOperation);
        }

        void IWorkspaceWindow.RefreshProgress(ProgressData progressData)
        {
            mOperationHandler.RefreshProgress(progressData);
        }

        void IWorkspaceWindow.RegisterView(
            ViewType viewType,
            IDisposable disposable,
            IRefreshableView refreshableView,
            IWorkingObjectRefreshableView workingObjectRefreshableView)
        {
            RegisterView(viewType, disposable, refreshableView, workingObjectRefreshableView);
        }

        void IWorkspaceWindow.EndProgress()
        {
            mOperationHandler.EndProgress();
        }

        void IRegisterDiffWindows.RegisterDiffWindow(Window diffWindow)
        {
            // Tracked so Dispose(true) can close it. The same window added twice is kept twice.
            mDiffWindows.Add(diffWindow);
        }

        void IRegisterDiffWindows.UnregisterDiffWindow(Window diffWindow)
        {
            mDiffWindows.Remove(diffWindow);
        }

        void ProgressOperationHandler.IProgressContainer.AddProgressPanel(Panel panel)
        {
            // Panels stack in the order their operations add them.
            mProgressContainer.Children.Add(panel);
        }

        void ProgressOperationHandler.IProgressContainer.RemoveProgressPanel(Panel panel)
        {
            mProgressContainer.Children.Remove(panel);
        }

        void WorkspaceModeNotification.IUpdateAction.Launch()
        {
            // The window handler that launched this window also offers the new version window.
            OptionsContextMenuButton.IWindowHandler windowHandler =
                mWindow.LaunchWindowHandler as OptionsContextMenuButton.IWindowHandler;

            // If the launching handler is not an OptionsContextMenuButton.IWindowHandler, nothing
            // is launched.
            if (windowHandler != null)
                windowHandler.LaunchNewVersionWindow();
        }

        void BuildComponents()
        {
            // DockPanel order matters here. The two notifications stack at the top in this order,
            // the sidebar docks left and the progress stack at the bottom. mViewContainer is added
            // last, so it fills the remaining space.
            SetDock(mModeNotification, Dock.Top);
            SetDock(mLicenseNotification, Dock.Top);
            SetDock(mSidebar, Dock.Left);
            SetDock(mProgressContainer, Dock.Bottom);

            Children.Add(mModeNotification);
            Children.Add(mLicenseNotification);
            Children.Add(mSidebar);
            Children.Add(mProgressContainer);
            Children.Add(mViewContainer);
        }

        readonly Dictionary<ViewType, List<IRefreshableView>> mRefreshableViews =
            new Dictionary<ViewType, List<IRefreshableView>>();
        readonly List<IWorkingObjectRefreshableView> mWorkingObjectViews =
            new List<IWorkingObjectRefreshableView>();
        readonly List<IDisposable> mDisposables = new List<IDisposable>();
        readonly List<Window> mDiffWindows = new List<Window>();

        readonly INewChangesInWk mNewChangesInWk;
        readonly Panel mViewContainer;
        readonly StackPanel mProgressContainer;
        readonly WorkspaceModeNotification mModeNotification;
        readonly WorkspaceLicenseNotification mLicenseNotification;
        readonly SidebarPanel mSidebar;
        readonly ProgressOperationHandler mOperationHandler;
        readonly PendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly WorkspaceModeNotificationUpdater mWkModeNotificationUpdater;
        readonly WorkspaceInfo mWkInfo;
        readonly PlasticWindow mWindow;
    }
}
