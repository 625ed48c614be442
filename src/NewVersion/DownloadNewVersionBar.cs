/*
 * A horizontal pair of a text and a progress bar that the new-version logic drives through
 * IDownloadProgress. Each ShowProgress call rewrites the localized text, moves the bar and makes
 * the panel visible; Hide only hides it and leaves the last values in place.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using PlasticGui;
using PlasticGui.NewVersion;

namespace PlasticAvalonia.NewVersion
{
    /// <summary>
    /// The status bar's part that shows how far the new version's download has gone; hidden when
    /// no download runs.
    /// </summary>
    internal class DownloadNewVersionBar : StackPanel, NewVersionNotificationLogic.IDownloadProgress
    {
        internal string Text { get { return mTextBlock.Text; } }

        internal DownloadNewVersionBar()
        {
            Orientation = Orientation.Horizontal;
            Spacing = 5;
            VerticalAlignment = VerticalAlignment.Center;
            // Starts hidden; ShowProgress is the only thing that reveals it.
            IsVisible = false;

            mTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mProgressBar = ControlBuilder.ProgressBars.CreateProgressBar();
            mProgressBar.IsIndeterminate = false;
            mProgressBar.IsVisible = true;
            mProgressBar.Width = 100;
            mProgressBar.Minimum = 0;
            // Matching the 0–100 range to the percent lets the value be assigned directly: 50
            // fills half the bar.
            mProgressBar.Maximum = 100;

            Children.Add(mTextBlock);
            Children.Add(mProgressBar);
        }

        /// <summary>
        /// The first call, with 0 from NewVersionDialog, is what makes the panel appear at all.
        /// </summary>
        public void ShowProgress(int percent)
        {
            mTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.DownloadingNewVersion, percent);
            mProgressBar.Value = percent;
            IsVisible = true;
        }

        public void Hide()
        {
            IsVisible = false;
        }

        readonly TextBlock mTextBlock;
        readonly ProgressBar mProgressBar;
    }
}
