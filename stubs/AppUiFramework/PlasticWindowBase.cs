// Stands in for the UI framework's base of the program's main windows and how zooming sizes them.
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Media;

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

        internal static IReadOnlyList<PlasticWindowBase> OpenWindows { get { return mOpenWindows; } }

        public PlasticWindowBase(ZoomResizeBehaviour resizeBehaviour)
        {
            mResizeBehaviour = resizeBehaviour;

            // A window opened after a zoom starts at that zoom.
            Opened += (sender, e) =>
            {
                mOpenWindows.Add(this);

                if (ZoomHandler.Zoom != 1.0)
                    ScaleContent(ZoomHandler.Zoom);
            };
            Closed += (sender, e) => mOpenWindows.Remove(this);
        }

        internal void ApplyZoom(double oldZoom, double newZoom)
        {
            ScaleContent(newZoom);

            if (mResizeBehaviour != ZoomResizeBehaviour.ResizeWindow)
                return;

            Width = Bounds.Width * newZoom / oldZoom;
            Height = Bounds.Height * newZoom / oldZoom;
        }

        void ScaleContent(double zoom)
        {
            LayoutTransformControl zoomed = Content as LayoutTransformControl;

            if (zoomed == null)
            {
                Control content = Content as Control;
                zoomed = new LayoutTransformControl();
                Content = zoomed;
                zoomed.Child = content;
            }

            zoomed.LayoutTransform = new ScaleTransform(zoom, zoom);
        }

        readonly ZoomResizeBehaviour mResizeBehaviour;

        static readonly List<PlasticWindowBase> mOpenWindows = new List<PlasticWindowBase>();
    }
}
