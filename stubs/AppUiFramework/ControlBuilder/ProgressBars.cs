// Stands in for the UI framework's progress bar factory.
using Avalonia.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class ProgressBars
    {
        public static ProgressBar CreateProgressBar()
        {
            ProgressBar result = new ProgressBar();
            result.IsIndeterminate = true;
            result.IsVisible = false;
            result.MinWidth = 60;
            return result;
        }
    }
}
