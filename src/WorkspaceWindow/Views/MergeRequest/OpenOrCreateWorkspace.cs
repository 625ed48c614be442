/*
 * Brings a repository up in a workspace window, optionally on a branch or changeset, then runs an
 * optional callback with the window and workspace. If a window already holds a workspace on the
 * repository, that window is activated, and the code either calls back at once or switches the
 * workspace. Otherwise the home window opens, repository info loads in the background, and a
 * dialog asks for a new workspace. That workspace gets its selector set, is opened, and is
 * reloaded. The entry points differ only in their target and in whether pending changes are
 * refreshed.
 */
using System;

using Avalonia.Threading;

using static AppUiFramework.Theme.TraceTimer;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

using PlasticGui;
using static PlasticGui.Plastic;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using PlasticGui.WorkspaceWindow.Update;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal static class OpenOrCreateWorkspace
    {
        /// <summary>
        /// Callback run once the window shows the workspace, receiving that window and the
        /// workspace it found or opened.
        /// </summary>
        internal delegate void WorkspaceOpenedDelegate(PlasticWindow plasticWindow, WorkspaceInfo wkInfo);

        /// <summary>
        /// Stores a factory used in place of the creation dialog. The field is static, so it stays
        /// in effect for every later call until set again.
        /// </summary>
        internal static void SetupCreateWorkspaceDialogForTesting(
            Func<WorkspaceCreationData> createWorkspaceDialog)
        {
            mCreateWorkspaceDialogForTesting = createWorkspaceDialog;
        }

        /// <summary>
        /// Passes no branch or changeset, so a workspace that already exists keeps whatever it has
        /// loaded and only gets the callback.
        /// </summary>
        internal static void ForRepository(
            RepositorySpec repSpec,
            PlasticWindow parentPlasticWindow,
            LaunchWindow.IWindowHandler launchWindowHandler,
            WorkspaceOpenedDelegate successOperationDelegate)
        {
            OpenWindow(
                repSpec,
                parentPlasticWindow,
                launchWindowHandler,
                null,
                null,
                successOperationDelegate,
                true);
        }

        /// <summary>
        /// Switches an existing workspace to the branch, or points a new one at it; the callback
        /// may be left null.
        /// </summary>
        internal static void ForRepositoryOnBranch(
            RepositorySpec repSpec,
            PlasticWindow parentPlasticWindow,
            LaunchWindow.IWindowHandler launchWindowHandler,
            BranchInfo branchInfo,
            WorkspaceOpenedDelegate successOperationDelegate = null)
        {
            OpenWindow(
                repSpec,
                parentPlasticWindow,
                launchWindowHandler,
                branchInfo,
                null,
                successOperationDelegate,
                true);
        }

        /// <summary>
        /// A changeset, when given, takes precedence over the branch in the switch. This entry
        /// point alone passes false for refreshItemsView, which leaves pending changes out of the
        /// refresh.
        /// </summary>
        internal static void ForRepositoryOnBranchOrChangeset(
            RepositorySpec repSpec,
            PlasticWindow parentPlasticWindow,
            LaunchWindow.IWindowHandler launchWindowHandler,
            BranchInfo branchInfo,
            ChangesetInfo changesetInfo,
            WorkspaceOpenedDelegate successOperationDelegate)
        {
            OpenWindow(
                repSpec,
                parentPlasticWindow,
                launchWindowHandler,
                branchInfo,
                changesetInfo,
                successOperationDelegate,
                false);
        }

        /// <summary>
        /// Opens the repository a link names; a link naming none opens nothing. allWorkspaces goes
        /// unused: the window lookup reads the workspaces again.
        /// </summary>
        internal static void FromPlasticLink(
            string plasticLink,
            LaunchWindow.IWindowHandler launchWindowHandler,
            System.Collections.Generic.List<WorkspaceInfo> allWorkspaces)
        {
            // new Uri throws UriFormatException for a string that is not an absolute URI, and that
            // exception reaches the caller.
            RepositorySpec repSpec = CreateRepSpecFromUri.GetRepSpecFromUri(new Uri(plasticLink));

            if (repSpec == null)
                return;

            // No parent window and no callback.
            ForRepository(repSpec, null, launchWindowHandler, null);
        }

        static void OpenWindow(
            RepositorySpec repSpec,
            PlasticWindow parentPlasticWindow,
            LaunchWindow.IWindowHandler launchWindowHandler,
            BranchInfo branchInfo,
            ChangesetInfo changesetInfo,
            WorkspaceOpenedDelegate successOperationDelegate,
            bool refreshItemsView)
        {
            WorkspaceInfo wkInfo;

            // Looks up a window on an existing workspace for the repository and returns that
            // workspace through wkInfo.
            PlasticWindow plasticWindow = GetPlasticWindowOnRepository.ForExistingWorkspace(
                repSpec, launchWindowHandler, out wkInfo, parentPlasticWindow);

            if (plasticWindow == null)
            {
                // No window was found, so the home window hosts the creation dialog and its
                // progress, and the rest of the flow continues asynchronously from there.
                plasticWindow = (PlasticWindow)
                    launchWindowHandler.OpenHome(Span.Empty);
                CreateWorkspaceAndSwitch(
                    plasticWindow, repSpec, branchInfo, changesetInfo, successOperationDelegate, refreshItemsView);
                return;
            }

            plasticWindow.Activate();

            // With no target, the workspace is left as it is and the callback, if any, runs right
            // away.
            if (branchInfo == null && changesetInfo == null)
            {
                if (successOperationDelegate != null)
                    successOperationDelegate(plasticWindow, wkInfo);

                return;
            }

            // The switch's end delegate receives reloaded items; the wrapper ignores them and
            // calls the callback with the window and workspace found above.
            SwitchToBranchOrChangeset(
                plasticWindow,
                repSpec,
                branchInfo,
                changesetInfo,
                successOperationDelegate == null ? null : new EndOperationDelegateForUpdatedItems(
                    reloadedUpdatableItems => successOperationDelegate(plasticWindow, wkInfo)),
                refreshItemsView);
        }

        /// <summary>
        /// Repository info must be loaded before the dialog can open. The waiter's first action
        /// does the lookup, and its second, which runs after the first ends, shows the dialog.
        /// </summary>
        static void CreateWorkspaceAndSwitch(
            PlasticWindow plasticWindow,
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            ChangesetInfo changesetInfo,
            WorkspaceOpenedDelegate successOperationDelegate,
            bool refreshItemsView)
        {
            RepositoryInfo repInfo = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                () =>
                {
                    repInfo = API.GetRepositoryInfo(repSpec);

                    // When only a changeset is given, its branch is looked up by BranchId so the
                    // selector can name both.
                    if (branchInfo == null && changesetInfo != null && repInfo != null)
                        branchInfo = API.GetBranchInfo(repInfo, changesetInfo.BranchId);
                },
                () =>
                {
                    // A lookup failure is rethrown rather than dropped. A repository that returns
                    // no info ends the flow without a dialog.
                    if (waiter.Exception != null)
                        throw waiter.Exception;

                    if (repInfo == null)
                        return;

                    ShowDialogAndCreateWorkspace(
                        plasticWindow, repInfo, branchInfo, changesetInfo, successOperationDelegate, refreshItemsView);
                });
        }

        /// <summary>
        /// The method is async void, so its caller cannot observe exceptions. Every failure from
        /// the dialog or the creation call is therefore caught here and passed to
        /// ExceptionsHandler.
        /// </summary>
        static async void ShowDialogAndCreateWorkspace(
            PlasticWindow plasticWindow,
            RepositoryInfo repInfo,
            BranchInfo branchInfo,
            ChangesetInfo changesetInfo,
            WorkspaceOpenedDelegate successOperationDelegate,
            bool refreshItemsView)
        {
            try
            {
                WorkspaceCreationData wkCreationData = mCreateWorkspaceDialogForTesting != null
                    ? mCreateWorkspaceDialogForTesting()
                    : await CreateWorkspaceDialog.
                        CreateWorkspaceForHomePanelAsync(plasticWindow.RestApi,
                        plasticWindow,
                        repInfo.GetRepSpec(),
                        false);

                // Once the workspace exists, the continuation sets its selector, opens it in this
                // window and reloads it.
                CreateWorkspace.ForHomeView(
                    wkCreationData,
                    plasticWindow.HomePanel.ProgressControls,
                    wkInfo => OpenWorkspaceAndUpdate(
                        plasticWindow,
                        wkInfo,
                        repInfo,
                        branchInfo,
                        changesetInfo,
                        successOperationDelegate,
                        refreshItemsView));
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        static void OpenWorkspaceAndUpdate(
            PlasticWindow plasticWindow,
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            BranchInfo branchInfo,
            ChangesetInfo changesetInfo,
            WorkspaceOpenedDelegate successOperationDelegate,
            bool refreshItemsView)
        {
            // Order matters here. The selector is stored and applied before the window opens the
            // workspace. UpdateWorkspace reads the workspace from the window's view, so it has to
            // follow OpenWorkspace.
            SetSelectorToBranchOrChangeset(wkInfo, repInfo, branchInfo, changesetInfo);

            plasticWindow.OpenWorkspace(wkInfo);

            UpdateWorkspace(
                plasticWindow,
                successOperationDelegate == null ? null : new Action(() =>
                    successOperationDelegate(plasticWindow, wkInfo)),
                refreshItemsView);
        }

        static void SetSelectorToBranchOrChangeset(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            BranchInfo branchInfo,
            ChangesetInfo changesetInfo)
        {
            SwitchToSelectorEntry selectorEntry = GetSelectorEntry(repInfo, branchInfo, changesetInfo);

            if (selectorEntry == null)
                return;

            string selector = SelectorBuilder.GetSelectorFromSwitchEntry(selectorEntry);

            API.SetSelector(wkInfo, selector, SetSelectorFlags.StoreAndApply);
        }

        /// <summary>
        /// A changeset together with a branch gives a changeset entry, and a branch alone gives a
        /// branch entry. Without a branch the result is null and the selector is left unchanged,
        /// even if a changeset was given.
        /// </summary>
        static SwitchToSelectorEntry GetSelectorEntry(
            RepositoryInfo repInfo,
            BranchInfo branchInfo,
            ChangesetInfo changesetInfo)
        {
            if (changesetInfo != null && branchInfo != null)
                return new SwitchToChangesetSelectorEntry(
                    repInfo, branchInfo.BranchName, changesetInfo.ChangesetId.ToString());

            if (branchInfo != null)
                return new SwitchToBranchSelectorEntry(repInfo, branchInfo.BranchName);

            return null;
        }

        /// <summary>
        /// Reloads the workspace open in the window, then calls the success action. The refresh
        /// flags start as pending, incoming and shelved changes. With refreshItemsView false,
        /// PendingChanges is cleared, leaving IncomingChanges | ShelvedChanges.
        /// </summary>
        static void UpdateWorkspace(
            PlasticWindow plasticWindow, Action successOperationDelegate, bool refreshItemsView)
        {
            UpdateWorkspaceOperation updateOperation = new UpdateWorkspaceOperation(
                plasticWindow.WorkspacePanel.WorkspaceView.WkInfo,
                plasticWindow.WorkspacePanel.WorkspaceView,
                plasticWindow.WorkspacePanel.WorkspaceView.Sidebar,
                plasticWindow.WorkspacePanel.WorkspaceView.Sidebar,
                new UpdateReport(plasticWindow),
                plasticWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                plasticWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                plasticWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                plasticWindow.WorkspacePanel.WorkspaceView.WkModeNotificationUpdater);

            UpdateWorkspaceOperation.RefreshOptions refreshOptions =
                UpdateWorkspaceOperation.RefreshOptions.PendingChanges |
                UpdateWorkspaceOperation.RefreshOptions.IncomingChanges |
                UpdateWorkspaceOperation.RefreshOptions.ShelvedChanges;

            if (!refreshItemsView)
                refreshOptions &= ~UpdateWorkspaceOperation.RefreshOptions.PendingChanges;

            updateOperation.Run(
                UpdateWorkspaceOperation.UpdateType.WorkspaceReload,
                null,
                successOperationDelegate,
                refreshOptions);
        }

        /// <summary>
        /// Uses the same flag rule as UpdateWorkspace. The controller is built from the window's
        /// workspace view, so it acts on the workspace already open there. A changeset wins over a
        /// branch, and with neither given nothing runs.
        /// </summary>
        static void SwitchToBranchOrChangeset(
            PlasticWindow plasticWindow,
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            ChangesetInfo changesetInfo,
            EndOperationDelegateForUpdatedItems successOperationDelegate,
            bool refreshItemsView)
        {
            SwitchController.RefreshOptions refreshOptions =
                SwitchController.RefreshOptions.PendingChanges |
                SwitchController.RefreshOptions.IncomingChanges |
                SwitchController.RefreshOptions.ShelvedChanges;

            if (!refreshItemsView)
                refreshOptions &= ~SwitchController.RefreshOptions.PendingChanges;

            SwitchController controller = new SwitchController(
                plasticWindow.WorkspacePanel.WorkspaceView.WkInfo,
                plasticWindow.WorkspacePanel.WorkspaceView,
                new UpdateReport(plasticWindow),
                new ApplyShelveReport(plasticWindow),
                new ContinueWithPendingChangesQuestionerBuilder(
                    plasticWindow,
                    plasticWindow.WorkspacePanel.WorkspaceView.Sidebar),
                new ShelvePendingChangesQuestionerBuilder(plasticWindow),
                new ApplyShelveWithConflictsQuestionerBuilder(plasticWindow),
                plasticWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                plasticWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                plasticWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                plasticWindow.WorkspacePanel.WorkspaceView.Sidebar,
                new EnableSwitchAndShelveFeature(
                    plasticWindow.WorkspacePanel.WorkspaceView.WkInfo,
                    plasticWindow.DialogHost));

            if (changesetInfo != null)
            {
                controller.SwitchToChangeset(
                    repSpec,
                    changesetInfo,
                    null,
                    successOperationDelegate,
                    refreshOptions);
                return;
            }

            if (branchInfo != null)
            {
                controller.SwitchToBranch(
                    repSpec,
                    branchInfo,
                    null,
                    successOperationDelegate,
                    refreshOptions);
            }
        }

        /// <summary>
        /// Null unless SetupCreateWorkspaceDialogForTesting has set it.
        /// </summary>
        static Func<WorkspaceCreationData> mCreateWorkspaceDialogForTesting;
    }
}
