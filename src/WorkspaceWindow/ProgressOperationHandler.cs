/*
 * Tracks the progress panels of long workspace operations: update, check-in, replication and a
 * generic IProgressOperation. Each kind is held in its own field and shown through the
 * IProgressContainer given to the constructor. Each Show method builds a panel and adds it to the
 * container, and Refresh methods forward data to it. End or Close methods remove the panel,
 * dispose it and clear the field, so each End must follow its Show. IsOperationInProgress reports
 * whether any operation is still running and, as a side effect, removes generic and replication
 * panels that have already finished.
 */
using Avalonia.Controls;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;

using AppUiFramework.Exceptions;
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.Client.BaseCommands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.WebApi;
using PlasticGui.WorkspaceWindow.Replication;

using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Replication;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

namespace PlasticAvalonia.WorkspaceWindow
{
    internal class ProgressOperationHandler : IProgressOperationHandler
    {
        /// <summary>
        /// When several panels exist at once, returns the first non-null one in the order update,
        /// check-in, replication, generic; returns null when none is shown.
        /// </summary>
        internal Panel ProgressPanel
        {
            get
            {
                if (mUpdProgress != null)
                    return mUpdProgress;

                if (mCheckInProgressPanel != null)
                    return mCheckInProgressPanel;

                if (mReplicationProgressPanel != null)
                    return mReplicationProgressPanel;

                if (mProgressPanel != null)
                    return mProgressPanel;

                return null;
            }
        }

        /// <summary>
        /// Implemented by the host that places panels in the window; this class only asks it to add
        /// and remove them.
        /// </summary>
        internal interface IProgressContainer
        {
            void AddProgressPanel(Panel panel);
            void RemoveProgressPanel(Panel panel);
        }

        internal ProgressOperationHandler(
            WorkspaceInfo wkInfo,
            IProgressContainer container,
            GuiHelpEvents guiHelpEvents)
        {
            mWkInfo = wkInfo;
            mProgressContainer = container;
            mGuiHelpEvents = guiHelpEvents;
        }

        /// <summary>
        /// Update and check-in panels count as running for as long as they exist, until their End
        /// method runs. A replication counts as running until EndReplicationProgress or
        /// CloseReplicationProgress sets the flag, and a generic panel until it reports itself
        /// finished. Example: a replication ended with EndReplicationProgress and a generic panel
        /// that showed a warning both still sit in the container; this call removes both through
        /// EndProgress and CloseReplicationProgress, then returns false.
        /// </summary>
        internal bool IsOperationInProgress()
        {
            if (mUpdProgress != null
                || mCheckInProgressPanel != null)
                return true;

            if (!mbIsReplicaFinished)
                return true;

            if (mProgressPanel != null
                && !mProgressPanel.IsProgressOperationFinished)
                return true;

            if (mProgressPanel != null)
                EndProgress();

            if (mReplicationProgressPanel != null)
                CloseReplicationProgress();

            return false;
        }

        /// <summary>
        /// When something is running, shows an information dialog and returns true; otherwise
        /// returns false silently, after the same cleanup.
        /// </summary>
        internal bool CheckOperationInProgress()
        {
            if (IsOperationInProgress())
            {
                GuiMessage.ShowInformation(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.OperationInProgressTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.OperationInProgressMessage));
                return true;
            }
            return false;
        }

        internal void ShowUpdateProgress(
            string title, UpdateNotifier notifier)
        {
            // Records feature use for the workspace's repository under the name "update" before
            // the panel is shown.
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo),
                "update");

            mUpdProgress = new UpdateProgressPanel(
                notifier, mWkInfo.ClientPath, title);
            mProgressContainer.AddProgressPanel(mUpdProgress);
        }

        /// <summary>
        /// Precondition: ShowUpdateProgress ran and this has not yet been called; the field is
        /// dereferenced without a null check.
        /// </summary>
        internal void EndUpdateProgress()
        {
            mProgressContainer.RemoveProgressPanel(mUpdProgress);
            mUpdProgress.Dispose();
            mUpdProgress = null;
        }

        internal void ShowCheckinProgressPanel()
        {
            mCheckInProgressPanel =
                new CheckinProgressPanel(mWkInfo.ClientPath);
            mProgressContainer.AddProgressPanel(mCheckInProgressPanel);
        }

        internal void EndCheckinProgress()
        {
            mProgressContainer.RemoveProgressPanel(mCheckInProgressPanel);
            mCheckInProgressPanel.Dispose();
            mCheckInProgressPanel = null;
        }

        internal void RefreshCheckinProgress(
            CheckinStatus checkinStatus,
            BuildProgressSpeedAndRemainingTime.ProgressData progressData)
        {
            // Only valid between ShowCheckinProgressPanel and EndCheckinProgress, while the field
            // is set.
            mCheckInProgressPanel.Refresh(checkinStatus, progressData);
        }

        internal void ShowReplicationProgressPanel(
            IPlasticWebRestApi restApi,
            PlasticWindow window,
            IReplicationOperation replicationOperation)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo),
                "replicate");

            // Cleared before the panel is created, so IsOperationInProgress reports the
            // replication as running from this point.
            mbIsReplicaFinished = false;
            mReplicationProgressPanel = new ReplicationProgressPanel(
                restApi, window, replicationOperation, mGuiHelpEvents);
            mProgressContainer.AddProgressPanel(mReplicationProgressPanel);
        }

        internal void RefreshReplicationProgress(
            BranchReplicationData replicationData,
            ReplicationStatus replicationStatus,
            int current,
            int total)
        {
            // Set again on every refresh, so a refresh after EndReplicationProgress marks the
            // replication as running once more.
            mbIsReplicaFinished = false;
            mReplicationProgressPanel.Refresh(
                replicationData, replicationStatus, current, total);
        }

        /// <summary>
        /// Marks the replication finished but leaves its panel in the container showing the final
        /// status. CloseReplicationProgress, called directly or through IsOperationInProgress,
        /// removes it.
        /// </summary>
        internal void EndReplicationProgress(ReplicationStatus replicationStatus)
        {
            mReplicationProgressPanel.Finish(replicationStatus);
            mbIsReplicaFinished = true;
        }

        internal void CloseReplicationProgress()
        {
            mProgressContainer.RemoveProgressPanel(mReplicationProgressPanel);
            mReplicationProgressPanel.Dispose();
            mReplicationProgressPanel = null;
            mbIsReplicaFinished = true;
        }

        /// <summary>
        /// Reads the check-in panel's cancel flag; requires the panel to be shown.
        /// </summary>
        internal bool HasCheckinCancelled()
        {
            return mCheckInProgressPanel.CancelPressed;
        }

        internal void ShowProgress(IProgressOperation progressOperation)
        {
            mProgressPanel = new ProgressPanel(progressOperation);
            mProgressContainer.AddProgressPanel(mProgressPanel);
        }

        internal void RefreshProgress(ProgressData progressData)
        {
            mProgressPanel.Refresh(progressData);
        }

        internal void EndProgress()
        {
            mProgressContainer.RemoveProgressPanel(mProgressPanel);
            mProgressPanel.Dispose();
            mProgressPanel = null;
        }

        /// <summary>
        /// Explicit interface member that forwards to the internal method, including its message
        /// and cleanup.
        /// </summary>
        bool IProgressOperationHandler.CheckOperationInProgress()
        {
            return CheckOperationInProgress();
        }

        CheckinProgressPanel mCheckInProgressPanel;

        UpdateProgressPanel mUpdProgress;
        ReplicationProgressPanel mReplicationProgressPanel;

        ProgressPanel mProgressPanel;

        readonly GuiHelpEvents mGuiHelpEvents;
        readonly IProgressContainer mProgressContainer;
        readonly WorkspaceInfo mWkInfo;

        /// <summary>
        /// Starts true so that no replication counts as running before one is shown.
        /// </summary>
        bool mbIsReplicaFinished = true;
    }
}
