/*
 * Lays out the workspace window's top bar: the switch-workspace button next to a panel that holds
 * the working-object button, the shelved-changes and incoming-changes notifications and the user
 * info panel. Workspace, working-object and user data arrive through the UpdateWorkspaceInfoBar
 * panel interfaces and are forwarded to the matching child control. SetWorkspace puts the children
 * into a loading state. SetWorkspaceView must follow it, because it builds BranchOperations from
 * the stored mWkInfo. Branch switching and branch creation from the branches popup both go through
 * that BranchOperations object. Dispose releases every child and unregisters the branches popup
 * from the workspace view.
 */
using System.Collections.Generic;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Menu;
using AppUiFramework.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

using PlasticAvalonia.WorkspaceWindow.Topbar.UserInfo;
using PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo;
using PlasticGui;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.WorkspaceWindow.CheckShelvedChanges;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.Topbar;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;

using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Update;
using PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class WorkspaceTopbar : DockPanel,
        UpdateWorkspaceInfoBar.IWorkspaceInfoPanel,
        UpdateWorkspaceInfoBar.IWorkingObjectInfoPanel,
        UpdateWorkspaceInfoBar.IUsersInfoPanel,
        BranchesListPopupPanel.IOperations,
        IQueryRefreshableView
    {
        internal IncomingChangesNotificationPanel IncomingChangesNotificationPanel
        {
            get
            {
                return mIncomingChangesNotificationPanel;
            }
        }

        internal ShelvedChangesNotificationPanel ShelvedChangesNotificationPanel
        {
            get
            {
                return mShelvedChangesNotificationPanel;
            }
        }

        internal WorkingObjectInfoButton WorkingObjectInfoButton
        {
            get
            {
                return mWorkingObjectInfoButton;
            }
        }

        internal WorkspaceTopbar(
            IOpenWorkspace openWorkspace,
            Topbar.IHomeContainer homeContainer,
            UserInfoPanel.IUserInfoChangeListener userInfoChangeListener,
            PlasticWindow window)
        {
            mWindow = window;
            BuildComponents(openWorkspace, homeContainer, userInfoChangeListener, window);
        }

        /// <summary>
        /// Each child gets the workspace first and is then put into its loading state. The loading
        /// texts stay until the UpdateInfo calls below deliver real data.
        /// </summary>
        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;

            mWorkingObjectInfoButton.SetWorkspace(wkInfo);
            mSwitchWorkspaceButton.SetWorkspace(wkInfo);
            mIncomingChangesNotificationPanel.SetWorkspace(wkInfo);
            mShelvedChangesNotificationPanel.SetWorkspace(wkInfo);

            mSwitchWorkspaceButton.SetLoadingForWorkspace(wkInfo);
            mWorkingObjectInfoButton.SetLoading();
        }

        internal void SetWorkspaceView(WorkspaceView workspaceView)
        {
            mWorkspaceView = workspaceView;

            // The branches popup is registered as a refreshable view for BranchesView, so changes
            // in the workspace view also refresh it.
            mWorkspaceView.RegisterRefreshableView(
                ViewType.BranchesView,
                mWorkingObjectInfoButton.BranchesListPopupPanel);

            // Passing this as the refreshable view routes branch-operation refreshes to
            // RefreshAndSelect, which refreshes the popup. mWkInfo is read here, so calling this
            // before SetWorkspace would pass null.
            mBranchOperations = new BranchOperations(
                mWkInfo,
                workspaceView,
                workspaceView.Sidebar,
                this,
                ViewType.BranchesView,
                null,
                new PlasticAvalonia.WorkspaceWindow.Views.Update.UpdateReport(mWindow),
                new PlasticAvalonia.WorkspaceWindow.Views.Merge.ApplyShelveReport(mWindow),
                new ContinueWithPendingChangesQuestionerBuilder(mWindow, workspaceView.Sidebar),
                new ShelvePendingChangesQuestionerBuilder(mWindow),
                new ApplyShelveWithConflictsQuestionerBuilder(mWindow),
                workspaceView.PendingChangesUpdater,
                workspaceView.IncomingChangesUpdater,
                workspaceView.ShelvedChangesUpdater,
                new PlasticAvalonia.WorkspaceWindow.Views.Update.EnableSwitchAndShelveFeature(mWkInfo, mWindow.DialogHost));
        }

        internal void Dispose()
        {
            mSwitchWorkspaceButton.Dispose();
            mIncomingChangesNotificationPanel.Dispose();
            mShelvedChangesNotificationPanel.Dispose();
            mWorkingObjectInfoButton.Dispose();
            mUserInfoPanel?.Dispose();
            
            // mWorkspaceView is null when SetWorkspaceView never ran; in that case nothing was
            // registered and the unregister is skipped.
            mWorkspaceView?.UnregisterRefreshableView(
                ViewType.BranchesView,
                mWorkingObjectInfoButton.BranchesListPopupPanel);
        }

        protected override void OnPropertyChanged(
            Avalonia.AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // When the top bar becomes hidden, both notification panels are hidden for the current
            // workspace. Becoming visible again does nothing here.
            if (change.Property == IsVisibleProperty
                && !change.GetNewValue<bool>())
            {
                ((IUpdateIncomingChanges)mIncomingChangesNotificationPanel).Hide(mWkInfo);
                ((IUpdateShelvedChangesNotification)mShelvedChangesNotificationPanel).Hide(mWkInfo);
            }
        }

        void UpdateWorkspaceInfoBar.IWorkspaceInfoPanel.UpdateInfo(
            string workspaceName, string workspacePath)
        {
            mSwitchWorkspaceButton.SetData(workspaceName, workspacePath);
            // The recent list is reloaded along with the new name and path, so the next menu built
            // reflects the change.
            mSwitchWorkspaceButton.ReloadRecentWorkspaces();
        }

        void UpdateWorkspaceInfoBar.IWorkingObjectInfoPanel.UpdateInfo(
            string objectType, string objectName, string repositoryName, string serverName)
        {
            mWorkingObjectInfoButton.SetData(objectType, objectName, repositoryName, serverName);
        }

        void UpdateWorkspaceInfoBar.IWorkingObjectInfoPanel.UpdateComment(
            string comment, bool bFailed)
        {
            mWorkingObjectInfoButton.SetComment(comment, bFailed);
        }

        void UpdateWorkspaceInfoBar.IUsersInfoPanel.SetUsers(
            List<UpdateWorkspaceInfoBar.UserInfo> users)
        {
            mUserInfoPanel?.SetUsers(users);
        }

        void IQueryRefreshableView.RefreshAndSelect(RepObjectInfo repObj)
        {
            // The repObj argument is ignored; only the branches popup is refreshed.
            mWorkingObjectInfoButton.BranchesListPopupPanel.Refresh();
        }

        void BranchesListPopupPanel.IOperations.SwitchToBranch(
            BranchInfo branchInfo)
        {
            // The flyout closes before the switch starts. If SetWorkspaceView has not run,
            // mBranchOperations is null and the switch is skipped, though the usage event is still
            // tracked.
            mWorkingObjectInfoButton.HideFlyout();

            RepositorySpec currentRepSpec = Plastic.API.GetRepositorySpec(mWkInfo);
            TrackFeatureUseEvent.For(currentRepSpec, "switch to branch from toolbar");

            mBranchOperations?.SwitchToBranch(
                currentRepSpec, branchInfo, null, null);
        }

        /// <summary>
        /// This handler is async void, so any exception, including one from the dialog, is caught
        /// here and passed to ExceptionsHandler rather than reaching the caller.
        /// </summary>
        async void BranchesListPopupPanel.IOperations.CreateNewBranch(
            string proposedBranchName)
        {
            try
            {
                mWorkingObjectInfoButton.HideFlyout();

                RepositorySpec currentRepSpec = Plastic.API.GetRepositorySpec(mWkInfo);
                TrackFeatureUseEvent.For(currentRepSpec, "create branch from toolbar");

                // The popup's cached main branch is used when present; otherwise the main branch
                // is fetched from the repository.
                BranchInfo mainBranch = mWorkingObjectInfoButton.BranchesListPopupPanel.MainBranch
                    ?? Plastic.API.GetMainBranch(currentRepSpec);

                PlasticGui.WorkingObjectInfo workingObjectInfo = PlasticGui.WorkingObjectInfo.Calculate(mWkInfo);
                BranchInfo currentBranch = workingObjectInfo.BranchInfo;

                BranchCreationData branchCreationData =
                    await CreateBranchDialog.CreateBranchFromMainOrCurrentBranchAsync(
                        GlobalConfig.Instance, currentRepSpec, mainBranch, currentBranch,
                        mWindow, !mWkInfo.IsTemporary, proposedBranchName);

                // Runs after the dialog's task completes, with whatever BranchCreationData it
                // returned. Nothing happens when mBranchOperations is still null.
                mBranchOperations?.CreateBranch(
                    branchCreationData, null, null);
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void BuildComponents(
            IOpenWorkspace openWorkspace,
            Topbar.IHomeContainer homeContainer,
            UserInfoPanel.IUserInfoChangeListener userInfoChangeListener,
            PlasticWindow window)
        {
            // Created before the right-hand panel so that panel's controls can be added beside it.
            mSwitchWorkspaceButton = new SwitchWorkspaceButton(openWorkspace);

            this.AddChildren(null, mSwitchWorkspaceButton,
                CreateLightColorPanel(window, homeContainer, userInfoChangeListener));
        }

        Panel CreateLightColorPanel(
            PlasticWindow window,
            Topbar.IHomeContainer homeContainer,
            UserInfoPanel.IUserInfoChangeListener userInfoChangeListener)
        {
            DockPanel panel = new DockPanel();
            // Leaves 10 units on the left and 5 on the right.
            panel.Margin = new Avalonia.Thickness(10, 0, 5, 0);

            mWorkingObjectInfoButton = new WorkingObjectInfoButton(this);
            mWorkingObjectInfoButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            mIncomingChangesNotificationPanel = new IncomingChangesNotificationPanel(
                window.WindowNotificationControl);

            mShelvedChangesNotificationPanel = new ShelvedChangesNotificationPanel();

            // The working-object button and shelved-changes panel form one group, and the
            // incoming-changes panel and user info panel form the other.
            panel.AddChildren(null, new Control[]
            {
                mWorkingObjectInfoButton,
                mShelvedChangesNotificationPanel
            }, null, new Control[]
            {
                mIncomingChangesNotificationPanel,
                CreateUserInfoPanel(homeContainer, userInfoChangeListener)
            });

            return panel;
        }

        Control CreateUserInfoPanel(
            Topbar.IHomeContainer homeContainer,
            UserInfoPanel.IUserInfoChangeListener userInfoChangeListener)
        {
            // Kept in a field so SetUsers and Dispose can reach it.
            mUserInfoPanel = new UserInfoPanel(homeContainer, userInfoChangeListener);

            return mUserInfoPanel;
        }

        SwitchWorkspaceButton mSwitchWorkspaceButton;

        WorkingObjectInfoButton mWorkingObjectInfoButton;
        IncomingChangesNotificationPanel mIncomingChangesNotificationPanel;
        ShelvedChangesNotificationPanel mShelvedChangesNotificationPanel;

        UserInfoPanel mUserInfoPanel;

        WorkspaceView mWorkspaceView;
        WorkspaceInfo mWkInfo;
        BranchOperations mBranchOperations;

        readonly PlasticWindow mWindow;
    }
}
