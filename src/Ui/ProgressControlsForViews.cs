/*
 * Drives a view's operation feedback through the client's progress interface. ShowProgress marks
 * an operation as running, shows the overlay, posts a Progress message to the view's status bar
 * and disables the given controls; HideProgress undoes all of it and clears the status message.
 * Errors and warnings go only to the status bar, so without one they are not shown. ShowProgress
 * can also be delayed with a one-shot dispatcher timer, which HideProgress or a new delayed call
 * cancels.
 */
using System;

using Avalonia.Controls;
using Avalonia.Threading;

using AppUiFramework.Controls;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// Progress and messages of a view's operations: the overlay covers the view while it runs,
    /// the view's controls can't be used meanwhile, and errors and warnings go to its status bar.
    /// </summary>
    internal class ProgressControlsForViews : PlasticGui.IProgressControls
    {
        /// <summary>
        /// With no status bar, the progress text shows only on the overlay, and errors and warnings
        /// are dropped.
        /// </summary>
        internal ProgressControlsForViews(
            OverlayProgressControl overlayProgressControl, Control[] controlsToDisable)
            : this(null, overlayProgressControl, controlsToDisable)
        {
        }

        internal ProgressControlsForViews(
            NotifyStatusBar notifyStatusBar,
            OverlayProgressControl overlayProgressControl,
            params Control[] controlsToDisable)
        {
            mNotifyStatusBar = notifyStatusBar;
            mOverlayProgressControl = overlayProgressControl;
            mControlsToDisable = controlsToDisable ?? new Control[0];
        }

        // between ShowProgress and HideProgress
        internal bool IsOperationRunning()
        {
            return mbIsOperationRunning;
        }

        void PlasticGui.IProgressControls.ShowProgress(string message)
        {
            mbIsOperationRunning = true;
            mOverlayProgressControl?.ShowProgress(message);
            Notify(NotifyStatusBar.Message.Type.Progress, message);
            // No earlier state is kept here: HideProgress enables every control in the list.
            SetControlsEnabled(false);
        }

        void PlasticGui.IProgressControls.HideProgress()
        {
            mbIsOperationRunning = false;
            // Cancels a pending delayed ShowProgress so it can't fire after the operation has
            // ended and bring the overlay back.
            StopDelayedProgress();
            mOverlayProgressControl?.HideProgress();
            // This clears whatever the view's status line holds, including an error or warning set
            // during the operation, since each Notify replaces the current message.
            mNotifyStatusBar?.ClearNotification();
            SetControlsEnabled(true);
        }

        void PlasticGui.IProgressControls.ShowError(string message)
        {
            Notify(NotifyStatusBar.Message.Type.Error, message);
        }

        void PlasticGui.IProgressControls.ShowWarning(string message)
        {
            Notify(NotifyStatusBar.Message.Type.Warning, message);
        }

        internal void ShowProgress(string message)
        {
            ((PlasticGui.IProgressControls)this).ShowProgress(message);
        }

        // Short operations end before the delay and show no progress at all.
        internal void ShowProgress(string message, TimeSpan delay)
        {
            // Only one delayed show is pending at a time; a later call restarts the wait with its
            // own message.
            StopDelayedProgress();

            // The handle is dropped before showing, so a later StopDelayedProgress won't dispose a
            // timer that has already run. IsOperationRunning stays false until the delay has
            // passed.
            mDelayedProgress = DispatcherTimer.RunOnce(() =>
            {
                mDelayedProgress = null;
                ShowProgress(message);
            }, delay);
        }

        internal void HideProgress()
        {
            ((PlasticGui.IProgressControls)this).HideProgress();
        }

        internal void ShowError(string message)
        {
            ((PlasticGui.IProgressControls)this).ShowError(message);
        }

        internal void ShowWarning(string message)
        {
            ((PlasticGui.IProgressControls)this).ShowWarning(message);
        }

        void Notify(NotifyStatusBar.Message.Type type, string message)
        {
            if (mNotifyStatusBar == null)
                return;

            mNotifyStatusBar.Notify(new NotifyStatusBar.Message(type, message));
        }

        void StopDelayedProgress()
        {
            if (mDelayedProgress == null)
                return;

            mDelayedProgress.Dispose();
            mDelayedProgress = null;
        }

        void SetControlsEnabled(bool isEnabled)
        {
            foreach (Control control in mControlsToDisable)
            {
                if (control != null)
                    control.IsEnabled = isEnabled;
            }
        }

        IDisposable mDelayedProgress;

        readonly NotifyStatusBar mNotifyStatusBar;
        readonly OverlayProgressControl mOverlayProgressControl;
        readonly Control[] mControlsToDisable;

        bool mbIsOperationRunning;
    }
}
