/*
 * Hosts one workspace view at a time and caches views for other opened workspaces, keyed by
 * WorkspaceInfo. OpenWorkspace reuses a cached view or creates one, and SetCurrentWorkspace then
 * makes it the only child, updates both topbars and records it as last opened. Opening a workspace
 * also disposes the other cached views, except those with unsaved changes or an operation in
 * progress, whose updaters are only stopped. When the window is closing, the panel asks about
 * unsaved changes and then about running operations, and it cancels the close if the user chooses
 * to. Repository details panels register refreshable views with the cached view whose repository
 * spec matches.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Common;
using Codice.Client.Common;

using PlasticAvalonia.Home.Repositories.Details;
using PlasticAvalonia.Preferences;
using PlasticAvalonia.WorkspaceWindow.Topbar;
using PlasticAvalonia.WorkspaceWindow.Topbar.UserInfo;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;

using Codice.Client.Common.WebApi;
using Codice.Utils;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.MergeRequest;

using Plastic = PlasticGui.Plastic;

namespace PlasticAvalonia.WorkspaceWindow
{
    internal class WorkspacePanel : Panel, RepositoryDetailsPanel.IWorkspaceRefreshableView
    {
        internal WorkspaceView WorkspaceView { get { return mCurrentWorkspaceView; } }
        internal WorkspaceTopbar WorkspaceTopbar { get { return mWorkspaceTopbar; } }

        public WorkspacePanel(
            PlasticWindow window,
            Topbar.Topbar.IHomeContainer homeContainer,
            IOpenWorkspace openWorkspace,
            UserInfoPanel.IUserInfoChangeListener userInfoChangeListener,
            Topbar.Topbar topbar,
            IPlasticWebRestApi restApi,
            XMergeLauncher.IWindowHandler mergeWindowHandler,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            mWindow = window;
            mTopbar = topbar;
            mRestApi = restApi;
            mMergeWindowHandler = mergeWindowHandler;
            mGuiHelpEvents = guiHelpEvents;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;

            mWorkspaceTopbar = new WorkspaceTopbar(
                openWorkspace, homeContainer, userInfoChangeListener, mWindow);

            // Hands the workspace topbar to the shared topbar so that it is shown there.
            topbar.SetWorkspaceTopbar(mWorkspaceTopbar);
        }

        internal void Dispose(bool isWindowClosing)
        {
            mWorkspaceTopbar.Dispose();

            // Every cached view is disposed with the closing flag, and not only the current one.
            foreach (WorkspaceView workspaceView in mWorkspaceViews.Values)
            {
                workspaceView.Dispose(isWindowClosing);
            }
        }

        internal void OpenWorkspace(
            WorkspaceInfo wkInfo,
            ViewType viewToShow,
            Topbar.Topbar.IHomeContainer homeContainer,
            PreferencesWindow.IWindowHandler preferencesWindowHandler)
        {
            // Before returning, the lookup also disposes or pauses the other cached views.
            mCurrentWorkspaceView = GetExistingWorkspaceView(wkInfo);

            // Only a newly created view receives viewToShow. A cached view keeps the view its
            // sidebar already had, so viewToShow is ignored for it.
            if (mCurrentWorkspaceView == null)
            {
                mCurrentWorkspaceView = GetNewWorkspaceView(wkInfo, homeContainer, preferencesWindowHandler);
                mCurrentWorkspaceView.ShowView(viewToShow);
            }

            SetCurrentWorkspace(wkInfo, mCurrentWorkspaceView);
        }

        internal void OnPlasticWindowClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The running operation prompt is reached only if the unsaved changes step did not
            // cancel the close.
            HandleUnsavedChanges(out bool cancel);

            if (cancel)
            {
                e.Cancel = true;
                return;
            }

            HandleRunningOperation(out cancel);

            if (cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Registration is skipped silently when no cached workspace view matches the repository.
        /// </summary>
        void RepositoryDetailsPanel.IWorkspaceRefreshableView.RegisterViewForRepository(
            RepositorySpec repSpec, ViewType viewType,
            IRefreshableView refreshableView, IDisposable disposable)
        {
            WorkspaceView wkView = GetWorkspaceViewForRepo(
                repSpec, mWorkspaceViews);

            if (wkView == null)
                return;

            wkView.RegisterView(viewType, disposable, refreshableView, null);
        }

        void RepositoryDetailsPanel.IWorkspaceRefreshableView.UnregisterViewForRepository(
            RepositorySpec repSpec, ViewType viewType,
            IRefreshableView refreshableView, IDisposable disposable)
        {
            WorkspaceView wkView = GetWorkspaceViewForRepo(
                repSpec, mWorkspaceViews);

            if (wkView == null)
                return;

            wkView.UnregisterView(viewType, disposable, refreshableView, null);
        }

        IRefreshView RepositoryDetailsPanel.IWorkspaceRefreshableView.GetRefreshViewForRepository(
            RepositorySpec repSpec)
        {
            return GetWorkspaceViewForRepo(repSpec, mWorkspaceViews);
        }

        void HandleUnsavedChanges(out bool cancel)
        {
            cancel = false;
            // Stops at the first view whose handling cancels, so later views with unsaved changes
            // are not asked about.
            foreach (WorkspaceInfo wkInfo in mWorkspaceViews.Keys)
            {
                WorkspaceView workspaceView = mWorkspaceViews[wkInfo];

                if (!workspaceView.HasUnsavedChanges())
                    continue;

                HandleUnsavedChangesInView(wkInfo, workspaceView, out cancel);

                if (cancel)
                    return;
            }
        }

        void HandleUnsavedChangesInView(WorkspaceInfo wkInfo, WorkspaceView workspaceView, out bool cancel)
        {
            // When the current view already shows pending changes, that view runs its own
            // unsaved-changes prompt.
            if (workspaceView == mCurrentWorkspaceView &&
                workspaceView.Sidebar.CurrentViewType == ViewType.PendingChangesView)
            {
                workspaceView.HandleUnsavedChanges(out cancel);
                return;
            }

            GuiMessage.GuiMessageResponseButton button = GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffBlockedTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffBlockedBeforeQuittingMessage, wkInfo.Name),
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewPendingChangesButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.DoNotSaveChanges));

            // Only Button3, "do not save", lets the close continue. Button1 and Button2 both
            // cancel it, and Button1 also switches to that workspace and opens its pending
            // changes.
            cancel = button != GuiMessage.GuiMessageResponseButton.Button3;

            if (button != GuiMessage.GuiMessageResponseButton.Button1)
                return;

            SetCurrentWorkspace(wkInfo, workspaceView);
            workspaceView.PendingChanges();
        }

        void HandleRunningOperation(out bool cancel)
        {
            cancel = false;

            WorkspaceInfo wkInfo = null;
            WorkspaceView workspaceView = null;

            // Only the first view found with a running operation is considered. If none is found,
            // wkInfo stays null and the close proceeds.
            foreach (WorkspaceInfo info in mWorkspaceViews.Keys)
            {
                workspaceView = mWorkspaceViews[info];

                if (!workspaceView.HasRunningOperation())
                    continue;

                wkInfo = info;
                break;
            }

            if (wkInfo == null)
                return;

            // For the current view a single yes question is asked, and the close is cancelled
            // unless the user confirms.
            if (workspaceView == mCurrentWorkspaceView)
            {
                cancel = !GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.OperationRunning),
                    PlasticLocalization.GetString(PlasticLocalization.Name.OperationRunningMessage),
                    PlasticLocalization.GetString(PlasticLocalization.Name.YesButton));

                return;
            }

            GuiMessage.GuiMessageResponseButton button = GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.OperationRunning),
                PlasticLocalization.GetString(PlasticLocalization.Name.OperationRunningForWorkspace, wkInfo.Name),
                PlasticLocalization.GetString(PlasticLocalization.Name.OperationRunningCancelButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.OperationRunningCloseAnywayButton));

            switch (button)
            {
                // Button1 cancels the close and brings the busy workspace forward, Button2 only
                // cancels, and any other answer lets the window close.
                case GuiMessage.GuiMessageResponseButton.Button1:
                    cancel = true;
                    SetCurrentWorkspace(wkInfo, workspaceView);
                    workspaceView.ShowView(workspaceView.Sidebar.CurrentViewType);
                    break;
                case GuiMessage.GuiMessageResponseButton.Button2:
                    cancel = true;
                    break;
                default:
                    break;
            }
        }

        void SetCurrentWorkspace(
            WorkspaceInfo wkInfo,
            WorkspaceView workspaceView)
        {
            mCurrentWorkspaceView = workspaceView;
            mCurrentWorkspaceView.UpdateTitle();

            mWorkspaceTopbar.SetWorkspaceView(workspaceView);
            mTopbar.SetWorkspace(wkInfo);

            // Clearing first keeps exactly one workspace view as this panel's child.
            Children.Clear();
            Children.Add(mCurrentWorkspaceView);

            SaveLastOpenedWorkspace(wkInfo);
        }

        WorkspaceView GetExistingWorkspaceView(WorkspaceInfo wkInfo)
        {
            // TryGetValue leaves result null when the workspace has no cached view, and the caller
            // then creates one.
            mWorkspaceViews.TryGetValue(wkInfo, out WorkspaceView result);

            if (result != null)
            {
                result.ShowView(result.Sidebar.CurrentViewType);
                // Restarts updaters that DisposeUnusedWorkspaceViews may have stopped while the
                // view was in the background.
                result.StartUpdaters(false);
            }

            // Runs whether or not a cached view was found, so opening a new workspace also prunes
            // the others.
            DisposeUnusedWorkspaceViews(wkInfo);

            return result;
        }

        static WorkspaceView GetWorkspaceViewForRepo(
            RepositorySpec repSpec,
            Dictionary<WorkspaceInfo, WorkspaceView> workspaceViews)
        {
            // Queries the repository spec of every cached workspace on each lookup and returns the
            // first match.
            foreach (WorkspaceInfo wkInfo in workspaceViews.Keys)
            {
                RepositorySpec currentRepSpec = Plastic.API.GetRepositorySpec(wkInfo);

                if (repSpec.Equals(currentRepSpec))
                    return workspaceViews[wkInfo];
            }

            return null;
        }

        WorkspaceView GetNewWorkspaceView(
            WorkspaceInfo wkInfo,
            Topbar.Topbar.IHomeContainer homeContainer,
            PreferencesWindow.IWindowHandler preferencesWindowHandler)
        {
            WorkspaceView result = new WorkspaceView(
                mWindow,
                homeContainer,
                mRestApi,
                wkInfo,
                mMergeWindowHandler,
                preferencesWindowHandler,
                mGuiHelpEvents,
                mOpenedCodeReviewWindows);

            // The cache holds one view per WorkspaceInfo, and this is reached only after the
            // lookup found none for wkInfo.
            mWorkspaceViews.Add(wkInfo, result);

            return result;
        }

        /// <summary>
        /// Views kept for unsaved changes or an operation in progress stay cached with their
        /// updaters stopped, and reopening them restarts the updaters.
        /// </summary>
        void DisposeUnusedWorkspaceViews(WorkspaceInfo wkInfoToIgnore)
        {
            foreach (WorkspaceInfo wkInfo in mWorkspaceViews.Keys)
            {
                if (wkInfo.Equals(wkInfoToIgnore))
                    continue;

                WorkspaceView wkView = mWorkspaceViews[wkInfo];

                if (wkView.HasUnsavedChanges() || wkView.HasWorkspaceOperationInProgress())
                {
                    wkView.StopUpdaters();
                    continue;
                }

                wkView.Dispose(false);
                mWorkspaceViews.Remove(wkInfo);
            }
        }

        static void SaveLastOpenedWorkspace(WorkspaceInfo wkInfo)
        {
            // Temporary workspaces are never recorded as the last opened workspace.
            if (wkInfo.IsTemporary)
                return;

            Plastic.ConfigAPI.SaveLastOpenedWorkspace(wkInfo.ClientPath);
        }

        readonly Dictionary<WorkspaceInfo, WorkspaceView>
            mWorkspaceViews = new Dictionary<WorkspaceInfo, WorkspaceView>();

        /// <summary>
        /// The view currently shown as this panel's child, set only through OpenWorkspace and
        /// SetCurrentWorkspace.
        /// </summary>
        WorkspaceView mCurrentWorkspaceView;

        readonly PlasticWindow mWindow;
        readonly Topbar.Topbar mTopbar;
        readonly WorkspaceTopbar mWorkspaceTopbar;
        readonly IPlasticWebRestApi mRestApi;
        readonly XMergeLauncher.IWindowHandler mMergeWindowHandler;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
    }
}
