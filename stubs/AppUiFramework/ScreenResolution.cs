// Stand-in for the UI framework's "width x height" of the screen a window is on.
using Avalonia.Controls;
using Avalonia.Platform;

namespace AppUiFramework
{
    public static class ScreenResolution
    {
        // Null when the window is on no known screen.
        public static string Get(Window window)
        {
            Screen screen = window.Screens.ScreenFromWindow(window);

            if (screen == null)
                return null;

            return string.Format("{0}x{1}", screen.Bounds.Width, screen.Bounds.Height);
        }
    }
}
