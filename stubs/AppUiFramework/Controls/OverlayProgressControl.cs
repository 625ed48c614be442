// Stands in for the UI framework's busy overlay: it covers its content with a dimmed layer and a
// progress bar while an operation runs.
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

namespace AppUiFramework.Controls
{
    public class OverlayProgressControl : Grid
    {
        public bool IsProgressVisible { get { return mOverlay.IsVisible; } }

        public OverlayProgressControl()
        {
            ProgressBar progressBar = ProgressBars.CreateProgressBar();
            progressBar.IsVisible = true;
            progressBar.Width = PROGRESS_WIDTH;
            progressBar.VerticalAlignment = VerticalAlignment.Center;
            progressBar.HorizontalAlignment = HorizontalAlignment.Center;

            mMessage = TextBlocks.CreateTextBlock();
            mMessage.HorizontalAlignment = HorizontalAlignment.Center;

            StackPanel progressPanel = new StackPanel { Spacing = 5 };
            progressPanel.VerticalAlignment = VerticalAlignment.Center;
            progressPanel.Children.Add(progressBar);
            progressPanel.Children.Add(mMessage);

            mOverlay = new Border();
            mOverlay.Background = new SolidColorBrush(
                ThemeBrushes.GetBrushColor(ThemeBrushes.Name.Background), OVERLAY_OPACITY);
            mOverlay.Child = progressPanel;
            mOverlay.IsVisible = false;
            mOverlay.ZIndex = 1;

            Children.Add(mOverlay);
        }

        public OverlayProgressControl(Control content) : this()
        {
            AddTargetControl(content);
        }

        /// <summary>
        /// Adds content under the overlay.
        /// </summary>
        public void AddTargetControl(Control content)
        {
            if (content != null)
                Children.Insert(0, content);
        }

        public void ShowProgress(string message)
        {
            mMessage.Text = message;
            mOverlay.IsVisible = true;
        }

        public void HideProgress()
        {
            mMessage.Text = string.Empty;
            mOverlay.IsVisible = false;
        }

        readonly Border mOverlay;
        readonly TextBlock mMessage;

        const double PROGRESS_WIDTH = 120;
        const double OVERLAY_OPACITY = 0.6;
    }
}
