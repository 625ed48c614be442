/*
 * Drives a dialog's validation feedback through the client's progress interface. ShowProgress
 * writes the message in the normal colour, reveals the progress control and disables the given
 * controls. HideProgress clears the label, hides the progress control and re-enables those
 * controls. Errors and warnings only replace and recolour the label text, leaving the progress
 * control and the other controls as they are. The internal methods forward to the explicit
 * interface implementations, so both paths behave the same, and a null progress control or label
 * is skipped.
 */
using Avalonia.Controls;

using AppUiFramework.Theme;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// Progress and messages of a dialog's validation: the progress indicator and notification
    /// label of its ValidationArea, and the controls that can't be used while it runs.
    /// </summary>
    internal class ProgressControlsForDialogs : PlasticGui.IProgressControls
    {
        internal TextBox NotificationLabel { get { return mNotificationLabel; } }

        internal ProgressControlsForDialogs(
            Control progress,
            TextBox notificationLabel,
            params Control[] controlsToDisable)
        {
            mProgress = progress;
            mNotificationLabel = notificationLabel;
            mControlsToDisable = controlsToDisable ?? new Control[0];

            // The progress control is hidden from the start, until the first ShowProgress.
            if (mProgress != null)
                mProgress.IsVisible = false;
        }

        void PlasticGui.IProgressControls.ShowProgress(string message)
        {
            SetMessage(message, ThemeBrushes.Name.Foreground);

            if (mProgress != null)
                mProgress.IsVisible = true;

            SetControlsEnabled(false);
        }

        void PlasticGui.IProgressControls.HideProgress()
        {
            SetMessage(string.Empty, ThemeBrushes.Name.Foreground);

            if (mProgress != null)
                mProgress.IsVisible = false;

            SetControlsEnabled(true);
        }

        void PlasticGui.IProgressControls.ShowError(string message)
        {
            SetMessage(message, ThemeBrushes.Name.ErrorText);
        }

        void PlasticGui.IProgressControls.ShowWarning(string message)
        {
            SetMessage(message, ThemeBrushes.Name.WarningForeground);
        }

        internal void ShowProgress(string message)
        {
            ((PlasticGui.IProgressControls)this).ShowProgress(message);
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

        void SetMessage(string message, ThemeBrushes.Name color)
        {
            // Without a label, messages are dropped; text and colour are always set together.
            if (mNotificationLabel == null)
                return;

            mNotificationLabel.Text = message;
            mNotificationLabel.Foreground = ThemeBrushes.GetBrush(color);
        }

        // Disabling remembers each control's state and enabling gives it back, so a control that
        // was disabled before the operation stays disabled after it.
        void SetControlsEnabled(bool isEnabled)
        {
            // Only the first disable in a row records the states; a second ShowProgress before
            // HideProgress keeps that first record. Null entries count as enabled.
            if (!isEnabled && mWasEnabled == null)
                mWasEnabled = System.Array.ConvertAll(mControlsToDisable, c => c == null || c.IsEnabled);

            for (int i = 0; i < mControlsToDisable.Length; i++)
            {
                if (mControlsToDisable[i] != null)
                    mControlsToDisable[i].IsEnabled = isEnabled && (mWasEnabled == null || mWasEnabled[i]);
            }

            // Clearing the record lets the next operation take a fresh snapshot.
            if (isEnabled)
                mWasEnabled = null;
        }

        readonly Control mProgress;
        readonly TextBox mNotificationLabel;
        readonly Control[] mControlsToDisable;
        bool[] mWasEnabled;
    }
}
