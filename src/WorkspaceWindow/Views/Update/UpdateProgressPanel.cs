/*
 * Shows a title, a progress bar and a status line next to a cancel button. Every 500 ms, at
 * background priority, it polls the UpdateNotifier for a status and file counts. Cancel disables
 * itself and asks the notifier to stop. Polling goes on until Dispose stops the timer and detaches
 * the click handler.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Forms.Controls;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    /// <summary>
    /// Progress of a workspace update: a title, the status the update reports through its
    /// notifier (polled), a bar of the files processed, and a cancel button that asks the
    /// notifier to stop.
    /// </summary>
    internal class UpdateProgressPanel : DockPanel
    {
        internal UpdateProgressPanel(UpdateNotifier notifier, string wkPath, string title)
        {
            mNotifier = notifier;
            mWkPath = wkPath;

            Margin = new Thickness(5);

            BuildComponents(title);

            mTimer = new DispatcherTimer(
                TimeSpan.FromMilliseconds(REFRESH_INTERVAL_MS),
                DispatcherPriority.Background,
                Timer_Tick);
            mTimer.Start();
        }

        internal void Dispose()
        {
            mTimer.Stop();
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            string status;
            long processedFiles;
            long totalFiles;
            // Pulls all three values in one call each tick. The panel keeps no progress state of
            // its own.
            mNotifier.GetProgress(out status, out processedFiles, out totalFiles);

            // An empty status falls back to the workspace path, which is also the text shown
            // before the first tick.
            mStatusText.Text = string.IsNullOrEmpty(status) ? mWkPath : status;
            // The bar value is whatever GetProgressBarPercent.ForTransfer returns for the
            // processed and total file counts.
            mProgressBar.Value = GetProgressBarPercent.ForTransfer(processedFiles, totalFiles);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Disabled first, so further clicks do not reach the notifier again.
            mCancelButton.IsEnabled = false;
            mNotifier.Cancel();
        }

        void BuildComponents(string title)
        {
            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            StackPanel progressPanel = new StackPanel();
            progressPanel.Children.Add(TextBlocks.CreateTextBlock(title));
            mProgressBar = ProgressBars.CreateProgressBar();
            progressPanel.Children.Add(mProgressBar);
            mStatusText = TextBlocks.CreateTextBlock(mWkPath);
            progressPanel.Children.Add(mStatusText);

            // The cancel button is docked right. The progress panel is added last, so the
            // DockPanel gives it the remaining width.
            DockPanel.SetDock(mCancelButton, Dock.Right);
            Children.Add(mCancelButton);
            Children.Add(progressPanel);
        }

        Button mCancelButton;
        ProgressBar mProgressBar;
        TextBlock mStatusText;

        readonly DispatcherTimer mTimer;
        readonly UpdateNotifier mNotifier;
        readonly string mWkPath;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int REFRESH_INTERVAL_MS = 500;
    }
}
