/*
 * Builds a fixed-height DockPanel with a progress bar docked left, the new-version bar docked
 * right and the message text in between. SetStatusBarMessage takes a message from a view's status
 * line and shows its text. It sets a tooltip with the same text, shows the progress bar only for
 * Progress messages and picks a colour through GetColor. Both factory methods build the same bar.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Theme;
using PlasticAvalonia.NewVersion;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// The bar at the bottom of a window: it shows the message of the view on screen, coloured by
    /// its kind, with a progress bar while an operation runs.
    /// </summary>
    internal class WindowStatusBar : DockPanel, IDisposable
    {
        internal static WindowStatusBar CreateForPlasticWorkspaceWindow()
        {
            return new WindowStatusBar();
        }

        internal static WindowStatusBar CreateForRegularWindow()
        {
            return new WindowStatusBar();
        }

        internal string MessageText { get { return mMessageTextBlock.Text; } }
        internal DownloadNewVersionBar DownloadNewVersionBar { get { return mDownloadNewVersionBar; } }

        WindowStatusBar()
        {
            Height = STATUS_BAR_HEIGHT;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ViewToolbarBackgroundBrush);

            mProgressBar = ControlBuilder.ProgressBars.CreateProgressBar();
            mProgressBar.Width = PROGRESS_WIDTH;
            mProgressBar.Margin = new Thickness(5, 0);
            mProgressBar.VerticalAlignment = VerticalAlignment.Center;

            mMessageTextBlock = ControlBuilder.TextBlocks.CreateTextBlockAutoTooltip(string.Empty);
            mMessageTextBlock.Margin = new Thickness(5, 0);

            mDownloadNewVersionBar = new DownloadNewVersionBar();
            mDownloadNewVersionBar.Margin = new Thickness(5, 0);

            SetDock(mProgressBar, Dock.Left);
            SetDock(mDownloadNewVersionBar, Dock.Right);
            Children.Add(mProgressBar);
            Children.Add(mDownloadNewVersionBar);
            // The text block is added last so that, with DockPanel's default LastChildFill, it
            // fills the space between the two docked bars.
            Children.Add(mMessageTextBlock);
        }

        /// <summary>
        /// null clears the bar.
        /// </summary>
        internal void SetStatusBarMessage(NotifyStatusBar.Message message)
        {
            // Example: a Warning message hides the progress bar and colours its text with the
            // warning brush; a Progress message shows the bar and uses the normal foreground.
            mProgressBar.IsVisible = message != null &&
                message.MessageType == NotifyStatusBar.Message.Type.Progress;

            mMessageTextBlock.Text = message == null ? string.Empty : message.Text;
            // The tooltip always matches the shown text, and is empty when the bar is cleared.
            ToolTip.SetTip(mMessageTextBlock, mMessageTextBlock.Text);
            mMessageTextBlock.Foreground = ThemeBrushes.GetBrush(GetColor(message));
        }

        public void Dispose()
        {
            // Disposing only detaches the three child controls.
            Children.Clear();
        }

        static ThemeBrushes.Name GetColor(NotifyStatusBar.Message message)
        {
            if (message == null)
                return ThemeBrushes.Name.Foreground;

            // Info and Progress messages, like a null one, fall to the normal foreground.
            switch (message.MessageType)
            {
                case NotifyStatusBar.Message.Type.Error:
                    return ThemeBrushes.Name.ErrorText;
                case NotifyStatusBar.Message.Type.Warning:
                    return ThemeBrushes.Name.WarningForeground;
                case NotifyStatusBar.Message.Type.Success:
                    return ThemeBrushes.Name.ForegroundSuccess;
                default:
                    return ThemeBrushes.Name.Foreground;
            }
        }

        readonly ProgressBar mProgressBar;
        readonly DownloadNewVersionBar mDownloadNewVersionBar;
        readonly TextBlock mMessageTextBlock;

        const double STATUS_BAR_HEIGHT = 24;
        const double PROGRESS_WIDTH = 60;
    }
}
