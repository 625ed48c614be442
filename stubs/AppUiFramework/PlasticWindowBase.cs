// Stands in for the UI framework's base of the program's main windows and how zooming sizes them.
using Avalonia.Controls;

namespace AppUiFramework
{
    public class PlasticWindowBase : Window
    {
        public enum ZoomResizeBehaviour
        {
            // Zooming scales the content inside the window as it is.
            KeepWindowSize,
            // Zooming grows or shrinks the window with its content.
            ResizeWindow
        }

        // Zoom is not in the build yet, so the behaviour has nothing to act on.
        public PlasticWindowBase(ZoomResizeBehaviour resizeBehaviour)
        {
        }
    }
}
