/*
 * Shows and drives the progress of a branch replication inside the workspace window. The owner
 * calls Refresh with each status update, which sets the title, the three global stage bars and a
 * per-stage bar. It calls Finish once at the end, which swaps Cancel for Close and, on error,
 * offers Retry and Skip. Button clicks go back to the IReplicationOperation, except Close and a
 * declined retry, which ask the workspace view's operation handler to close the panel. The
 * replication data last passed to Refresh is kept so that Retry can reopen the dialog with it.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common.Replication;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Replication;

namespace PlasticAvalonia.WorkspaceWindow.Views.Replication
{
    internal class ReplicationProgressPanel : DockPanel
    {
        /// <summary>
        /// Exposed so the owner can reach these controls; they exist only after the constructor has
        /// run BuildComponents.
        /// </summary>
        internal Button CloseButton { get { return mCloseButton; } }
        internal Button RetryButton { get { return mRetryButton; } }
        internal TextBlock GlobalStageLabel { get { return mGlobalStageLabel; } }

        internal ReplicationProgressPanel(
            IPlasticWebRestApi restApi,
            PlasticWindow window,
            IReplicationOperation operation,
            GuiHelpEvents guiHelpEvents)
        {
            mRestApi = restApi;
            mWindow = window;
            mReplicationOperation = operation;
            mGuiHelpEvents = guiHelpEvents;

            Margin = new Thickness(5);

            // BuildComponents must run first, since ShowInProgressButtons sets visibility on
            // buttons that it creates; a new panel starts with only Cancel visible.
            BuildComponents();
            ShowInProgressButtons();
        }

        internal void Refresh(
            BranchReplicationData replicationData,
            ReplicationStatus replicationStatus,
            int current,
            int total)
        {
            // Kept for RetryButton_Clicked, which reopens the retry dialog with the data of the
            // replication shown last.
            mCurrentReplicationData = replicationData;

            UpdateProgressTitle(replicationData, current, total);
            UpdateProgress(replicationStatus);
        }

        internal void Finish(ReplicationStatus replicationStatus)
        {
            // A null status is replaced by a finished status from ReplicationDialogs. That way
            // UpdateProgress, which ignores null, still runs, and ErrorException can be read
            // below.
            if (replicationStatus is null)
                replicationStatus = ReplicationDialogs.BuildOperationFinishedProgress();

            UpdateProgress(replicationStatus);

            mCancelButton.IsVisible = false;
            mCloseButton.IsVisible = true;

            // Without an error the panel ends with only Close. With one, Retry is offered, and
            // Skip only when the operation says skipping is available.
            if (replicationStatus.ErrorException == null)
                return;

            mSkipButton.IsVisible = mReplicationOperation.IsSkipOptionAvailable();
            mRetryButton.IsVisible = true;
        }

        /// <summary>
        /// Detaches the four click handlers attached in CreateMainBox; each Unset call pairs with
        /// the SetClickEvent call for the same button and handler.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mSkipButton, SkipButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mRetryButton, RetryButton_Clicked);
        }

        void CancelButton_Clicked(object sender, EventArgs args)
        {
            mReplicationOperation.Cancel();
        }

        void CloseButton_Clicked(object sender, EventArgs args)
        {
            CloseProgress();
        }

        /// <summary>
        /// The panel returns to its running look and clears the stage text before the operation is
        /// told to skip, so the next Refresh starts from a clean state.
        /// </summary>
        void SkipButton_Clicked(object sender, EventArgs args)
        {
            ShowInProgressButtons();
            mGlobalStageLabel.Text = string.Empty;

            mReplicationOperation.Skip();
        }

        async void RetryButton_Clicked(object sender, EventArgs args)
        {
            try
            {
            BranchReplicationData replicationData = await
                ReplicationDialog.RetryReplicaAsync(
                    mWindow, mRestApi, mCurrentReplicationData, mGuiHelpEvents);

            // If the retry dialog is declined, the whole progress panel is closed rather than left
            // showing the failed state.
            if (!replicationData.Result)
            {
                CloseProgress();
                return;
            }

            ShowInProgressButtons();
            mGlobalStageLabel.Text = string.Empty;

            // Retries with the data the dialog returned, so changes made in the dialog apply.
            mReplicationOperation.Retry(replicationData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void UpdateProgressTitle(
            BranchReplicationData replicationData,
            int current,
            int total)
        {
            string progressTitle = ReplicationDialogs.GetProgressTitle(replicationData);

            // The counter is appended only for batches of more than one. Current is capped at
            // total, so current 4 with total 3 passes 3 and 3.
            if (total > 1)
            {
                progressTitle += PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReplicationMessageProgress,
                    Math.Min(current, total), total);
            }

            mTitle.Text = progressTitle;
        }

        void UpdateProgress(ReplicationStatus replicationStatus)
        {
            // Null updates are ignored and leave every bar as it was.
            if (replicationStatus is null)
                return;

            UpdateGlobalProgress(replicationStatus);
            UpdateCurrentStageProgress(replicationStatus);
        }

        void UpdateGlobalProgress(ReplicationStatus replicationStatus)
        {
            // The enum is read as an integer and split by the stage constants: below 20 is fetch,
            // 20 to 37 is push and 38 is introduce. Values of 39 and above fall to the timeout,
            // exception or finished branches. For example, a status of 25 fills the fetch bar,
            // asks the translator for the push bar value and empties the introduce bar.
            int status = (int)replicationStatus.Status;

            if (status < PUSH_STAGE_START)
            {
                TextBlocks.RemoveErrorClass(mGlobalStageLabel);
                mGlobalStageLabel.Text = PlasticLocalization.GetString(
                    PlasticLocalization.Name.FetchLabelLong);
                mFetchingMetadataBar.Value = ReplicationStatusTranslator
                    .GetFetchGlobalProgress(replicationStatus.Status);
                mPushingMetadataBar.Value = 0;
                mIntroducingDataBar.Value = 0;
            }
            else if (status < INTRODUCE_STAGE_START)
            {
                TextBlocks.RemoveErrorClass(mGlobalStageLabel);
                mGlobalStageLabel.Text = PlasticLocalization.GetString(
                    PlasticLocalization.Name.PushLabelLong);
                mFetchingMetadataBar.Value = 100;
                mPushingMetadataBar.Value = ReplicationStatusTranslator
                    .GetPushGlobalProgress(replicationStatus.Status);
                mIntroducingDataBar.Value = 0;
            }
            else if (status < INTRODUCE_STAGE_END)
            {
                TextBlocks.RemoveErrorClass(mGlobalStageLabel);
                mGlobalStageLabel.Text = PlasticLocalization.GetString(
                    PlasticLocalization.Name.IntroduceLabelLong);
                mFetchingMetadataBar.Value = 100;
                mPushingMetadataBar.Value = 100;
                mIntroducingDataBar.Value = replicationStatus.Progress;
            }
            else if (replicationStatus.Status == EnumReplicationStatus.timeout)
            {
                // The timeout and exception branches only mark the label as an error and change
                // its text; the three bars keep the values from the last update.
                TextBlocks.AddErrorClass(mGlobalStageLabel);
                mGlobalStageLabel.Text = PlasticLocalization.GetString(
                    PlasticLocalization.Name.OperationTimeoutErrorMessage);
            }
            else if (replicationStatus.Status == EnumReplicationStatus.exception)
            {
                // Relies on ErrorException being set whenever the status is exception, since its
                // Message is read directly.
                TextBlocks.AddErrorClass(mGlobalStageLabel);
                mGlobalStageLabel.Text = PlasticLocalization.GetString(
                    PlasticLocalization.Name.OperationFailedErrorMessage,
                    replicationStatus.ErrorException.Message);
            }
            else
            {
                // Any other status at or above 39 counts as finished and fills all three bars.
                TextBlocks.RemoveErrorClass(mGlobalStageLabel);
                mGlobalStageLabel.Text = PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReplicationFinishedMessage);
                mFetchingMetadataBar.Value = 100;
                mPushingMetadataBar.Value = 100;
                mIntroducingDataBar.Value = 100;
            }
        }

        void UpdateCurrentStageProgress(ReplicationStatus replicationStatus)
        {
            // Final stages hide the per-stage label and bar and stop any animation, leaving only
            // the global view.
            if (ReplicationStatusTranslator.IsFinalStage(replicationStatus.Status))
            {
                StopCurrentProgressAnimation();
                HideCurrentStageProgress();
                return;
            }

            ShowCurrentStageProgress();
            mCurrentStageProgressLabel.Text = ReplicationStatusTranslator
                .GetCurrentStageCaption(replicationStatus);

            // Stages without a defined progress show an indeterminate bar; otherwise the bar shows
            // Progress directly.
            if (!ReplicationStatusTranslator.HasDefinedProgress(replicationStatus.Status))
            {
                StartCurrentProgressAnimation();
                return;
            }

            StopCurrentProgressAnimation();
            mCurrentStageProgressBar.Value = replicationStatus.Progress;
        }

        /// <summary>
        /// Start and Stop write IsIndeterminate only when it changes, so repeated updates in the
        /// same mode leave the bar untouched.
        /// </summary>
        void StartCurrentProgressAnimation()
        {
            if (mCurrentStageProgressBar.IsIndeterminate)
                return;

            mCurrentStageProgressBar.IsIndeterminate = true;
        }

        void StopCurrentProgressAnimation()
        {
            if (!mCurrentStageProgressBar.IsIndeterminate)
                return;

            mCurrentStageProgressBar.IsIndeterminate = false;
        }

        void CloseProgress()
        {
            // Closing is delegated to the operation handler of the window's workspace view.
            mWindow.WorkspacePanel.WorkspaceView.OperationHandler.
                CloseReplicationProgress();
        }

        /// <summary>
        /// The running state shows only Cancel; Finish later switches to Close and, on error, to
        /// Retry and Skip.
        /// </summary>
        void ShowInProgressButtons()
        {
            mCancelButton.IsVisible = true;
            mCloseButton.IsVisible = false;
            mSkipButton.IsVisible = false;
            mRetryButton.IsVisible = false;
        }

        void HideCurrentStageProgress()
        {
            mCurrentStageProgressLabel.IsVisible = false;
            mCurrentStageProgressBar.IsVisible = false;
        }

        void ShowCurrentStageProgress()
        {
            mCurrentStageProgressLabel.IsVisible = true;
            mCurrentStageProgressBar.IsVisible = true;
        }

        void BuildComponents()
        {
            Children.Add(CreateMainBox());
        }

        Panel CreateMainBox()
        {
            // Controls are created here and stored in fields, which is why the fields stay null
            // until the constructor calls BuildComponents.
            mTitle = TextBlocks.CreateTextBlock();
            TextBlocks.AddH5Class(mTitle);

            mGlobalStageLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.OperationInProgressCaption));

            mCurrentStageProgressLabel = TextBlocks.CreateTextBlock(string.Empty);
            mCurrentStageProgressBar = ProgressBars.CreateProgressBar();

            mCancelButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.CancelIcon), 
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CancelButton),
                18);
            // Handlers are attached through mEventExceptionsCatcher, and Dispose removes them the
            // same way.
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Clicked);

            mRetryButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RetryButton));
            mEventExceptionsCatcher.SetClickEvent(
                mRetryButton, RetryButton_Clicked);

            mSkipButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SkipButton));
            mEventExceptionsCatcher.SetClickEvent(
                mSkipButton, SkipButton_Clicked);

            mCloseButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CloseButton));
            mEventExceptionsCatcher.SetClickEvent(
                mCloseButton, CloseButton_Clicked);

            Panel progressPanel = EntriesPacker.CreateVPanel(
                mTitle,
                mGlobalStageLabel,
                CreateGlobalProgressView(),
                mCurrentStageProgressLabel,
                mCurrentStageProgressBar);

            // Cancel sits in its own nested panel. The four buttons share one row, and their
            // visibility decides which of them show at a time.
            Panel buttonsPanel = EntriesPacker.CreateHPanel(
                5,
                EntriesPacker.CreateHPanel(5, mCancelButton),
                mCloseButton,
                mSkipButton,
                mRetryButton);

            buttonsPanel.HorizontalAlignment = HorizontalAlignment.Right;

            return EntriesPacker.CreateVPanel(
                progressPanel,
                buttonsPanel);
        }

        Panel CreateGlobalProgressView()
        {
            // Three equal star columns give each global stage a third of the width; only the
            // middle bar has a margin, which spaces it from its neighbours.
            Grid grid = new Grid();

            mFetchingMetadataBar = ProgressBars.CreateProgressBar();
            mPushingMetadataBar = ProgressBars.CreateProgressBar();
            mIntroducingDataBar = ProgressBars.CreateProgressBar();

            mPushingMetadataBar.Margin = new Thickness(5);

            ColumnDefinition progressBar1ColumnDefinition = new ColumnDefinition();
            ColumnDefinition progressBar2ColumnDefinition = new ColumnDefinition();
            ColumnDefinition progressBar3ColumnDefinition = new ColumnDefinition();

            progressBar1ColumnDefinition.Width = new GridLength(1, GridUnitType.Star);
            progressBar2ColumnDefinition.Width = new GridLength(1, GridUnitType.Star);
            progressBar3ColumnDefinition.Width = new GridLength(1, GridUnitType.Star);

            grid.ColumnDefinitions.Add(progressBar1ColumnDefinition);
            grid.ColumnDefinitions.Add(progressBar2ColumnDefinition);
            grid.ColumnDefinitions.Add(progressBar3ColumnDefinition);

            Grid.SetColumn(mFetchingMetadataBar, 0);
            Grid.SetColumn(mPushingMetadataBar, 1);
            Grid.SetColumn(mIntroducingDataBar, 2);

            grid.Children.Add(mFetchingMetadataBar);
            grid.Children.Add(mPushingMetadataBar);
            grid.Children.Add(mIntroducingDataBar);

            return grid;
        }

        TextBlock mTitle;
        TextBlock mGlobalStageLabel;
        ProgressBar mFetchingMetadataBar;
        ProgressBar mPushingMetadataBar;
        ProgressBar mIntroducingDataBar;
        TextBlock mCurrentStageProgressLabel;
        ProgressBar mCurrentStageProgressBar;
        Button mCancelButton;
        Button mRetryButton;
        Button mSkipButton;
        Button mCloseButton;

        /// <summary>
        /// Null until the first Refresh.
        /// </summary>
        BranchReplicationData mCurrentReplicationData;

        readonly IPlasticWebRestApi mRestApi;
        readonly PlasticWindow mWindow;
        readonly IReplicationOperation mReplicationOperation;
        readonly GuiHelpEvents mGuiHelpEvents;

        /// <summary>
        /// Holds the click subscriptions of the four buttons.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();

        /// <summary>
        /// Integer thresholds on EnumReplicationStatus that UpdateGlobalProgress uses to split
        /// statuses into fetch, push and introduce stages.
        /// </summary>
        const int PUSH_STAGE_START = 20;
        const int INTRODUCE_STAGE_START = 38;
        const int INTRODUCE_STAGE_END = 39;
    }
}
