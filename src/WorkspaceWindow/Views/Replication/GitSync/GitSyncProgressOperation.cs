/*
 * Runs a Git sync started from a dialog and lets the progress view close or retry it. Sync awaits
 * GitSyncDialog and stops if the dialog's result is negative. Otherwise it keeps the repository
 * spec from that result and hands the sync data, the two updaters and this object to
 * SyncWithProgress.Run. Close and Retry, reached through IProgressOperation, both end the window's
 * progress first, and Retry then reopens the dialog with the kept spec.
 */
using System;

using Avalonia.Controls;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Replication.GitSync;

namespace PlasticAvalonia.WorkspaceWindow.Views.Replication.GitSync
{
    internal class GitSyncProgressOperation : IProgressOperation
    {
        internal GitSyncProgressOperation(
            IWorkspaceWindow workspaceWindow,
            Window window,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater)
        {
            mWorkspaceWindow = workspaceWindow;
            mWindow = window;

            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
        }

        /// <summary>
        /// Being async void, it has no caller that can await it, so it catches every exception
        /// itself and passes it to ExceptionsHandler.
        /// </summary>
        internal async void Sync(RepositorySpec repSpec)
        {
            try
            {
                GitSyncData gitSyncData = await GitSyncDialog
                    .SyncAsync(mWindow, repSpec);

                if (!gitSyncData.Result)
                    return;

                mRepositorySpec = gitSyncData.RepositoryInfo.GetRepSpec();

                SyncWithProgress.Run(mWorkspaceWindow, this,
                    mIncomingChangesUpdater, mShelvedChangesUpdater, gitSyncData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void IProgressOperation.Close()
        {
            mWorkspaceWindow.EndProgress();
        }

        void IProgressOperation.Retry()
        {
            mWorkspaceWindow.EndProgress();
            Sync(mRepositorySpec);
        }

        /// <summary>
        /// Set only after the dialog is accepted, so it holds the repository of the last started
        /// sync rather than the spec first passed to Sync.
        /// </summary>
        RepositorySpec mRepositorySpec;

        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly Window mWindow;
        readonly IWorkspaceWindow mWorkspaceWindow;
    }
}
