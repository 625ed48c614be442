// Stands in for the UI framework's panel factory: content with zoom controls floating over its
// bottom right corner.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework.ControlBuilder
{
    public static class Panels
    {
        public static Panel CreatePanelWithZoomControls(Control content, Control zoomControls)
        {
            Panel result = new Panel();

            zoomControls.HorizontalAlignment = HorizontalAlignment.Right;
            zoomControls.VerticalAlignment = VerticalAlignment.Bottom;
            zoomControls.Margin = new Thickness(0, 0, ZOOM_CONTROLS_MARGIN, ZOOM_CONTROLS_MARGIN);

            result.Children.Add(content);
            result.Children.Add(zoomControls);
            return result;
        }

        const double ZOOM_CONTROLS_MARGIN = 20;
    }
}
