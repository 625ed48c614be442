/*
 * Entry points for branch pull, push and Git sync from the workspace views. Each pull or push
 * method awaits a replication dialog and returns silently when the dialog's Result is false.
 * Otherwise it passes the single returned BranchReplicationData to Replicate, which runs it
 * through a new ReplicationRunner. Each async void method catches exceptions from the dialog or
 * the runner and sends them to ExceptionsHandler. SyncWithGit instead hands the whole flow to a
 * GitSyncProgressOperation.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticAvalonia.WorkspaceWindow.Views.Replication.GitSync;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Replication;
using PlasticGui.WorkspaceWindow.Replication.GitSync;

namespace PlasticAvalonia.WorkspaceWindow.Views.Replication
{
    public static class ReplicationOperations
    {
        internal static async void PullBranch(
            IPlasticWebRestApi restApi,
            Window window,
            IWorkspaceWindow workspaceWindow,
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                BranchReplicationData replicationData = await
                    ReplicationDialog.PullBranchAsync(
                        window, restApi, repSpec, branchInfo, guiHelpEvents);

                // Nothing is replicated unless the dialog reports a positive Result.
                if (!replicationData.Result)
                    return;

                Replicate(workspaceWindow, replicationData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Same flow as PullBranch, except the dialog is opened without a preselected BranchInfo.
        /// </summary>
        internal static async void PullRemoteBranch(
            IPlasticWebRestApi restApi,
            Window window,
            IWorkspaceWindow workspaceWindow,
            RepositorySpec repSpec,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                BranchReplicationData replicationData = await
                    ReplicationDialog.PullRemoteBranchAsync(
                        window, restApi, repSpec, guiHelpEvents);

                if (!replicationData.Result)
                    return;

                Replicate(workspaceWindow, replicationData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        internal static async void PushBranch(
            IPlasticWebRestApi restApi,
            Window window,
            IWorkspaceWindow workspaceWindow,
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                BranchReplicationData replicationData = await
                    ReplicationDialog.PushBranchAsync(
                        window, restApi, repSpec, branchInfo, guiHelpEvents);

                if (!replicationData.Result)
                    return;

                Replicate(workspaceWindow, replicationData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        internal static void SyncWithGit(
            PlasticWindow window,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            RepositorySpec repSpec)
        {
            // The workspace view serves as the IWorkspaceWindow that shows and ends progress,
            // while the PlasticWindow owns the dialog. The operation object passes itself on as
            // the progress operation, so later Close and Retry calls still reach it after this
            // method returns.
            GitSyncProgressOperation gitSyncProgressOperation = new(
                window.WorkspacePanel.WorkspaceView,
                window,
                incomingChangesUpdater,
                shelvedChangesUpdater);

            gitSyncProgressOperation.Sync(repSpec);
        }

        static void Replicate(
            IWorkspaceWindow workspaceWindow,
            BranchReplicationData replicationData)
        {
            // A new runner is built on every call and given a list holding just this one
            // replication.
            ReplicationRunner runner = new(workspaceWindow, false);

            runner.Replicate(new List<BranchReplicationData> { replicationData });
        }
    }
}
