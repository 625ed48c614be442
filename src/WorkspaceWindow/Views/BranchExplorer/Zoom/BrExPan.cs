/*
 * Pans the diagram through the canvas's pointer events. A press with the middle button, or the
 * left button on anything that is not a BrExShape, starts a drag and captures the pointer. Each
 * move adds the pointer's movement to the zoom's Offset, and release ends the drag. Dispose
 * unsubscribes the three handlers.
 */
using Avalonia;
using Avalonia.Input;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Zoom
{
    /// <summary>
    /// Drags the diagram: with the middle button anywhere, or the left button on empty canvas.
    /// </summary>
    internal class BrExPan
    {
        internal BrExPan(VirtualCanvas canvas, BrExZoom zoom)
        {
            mCanvas = canvas;
            mZoom = zoom;

            mCanvas.PointerPressed += Canvas_PointerPressed;
            mCanvas.PointerMoved += Canvas_PointerMoved;
            mCanvas.PointerReleased += Canvas_PointerReleased;
        }

        internal void Dispose()
        {
            mCanvas.PointerPressed -= Canvas_PointerPressed;
            mCanvas.PointerMoved -= Canvas_PointerMoved;
            mCanvas.PointerReleased -= Canvas_PointerReleased;
        }

        void Canvas_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            PointerPointProperties properties = e.GetCurrentPoint(mCanvas).Properties;

            bool bStartsPan = properties.IsMiddleButtonPressed ||
                (properties.IsLeftButtonPressed && !(e.Source is BrExShape));

            if (!bStartsPan)
                return;

            mLastPoint = e.GetPosition(mCanvas);
            mbIsPanning = true;
            // Capture keeps move and release events arriving while the pointer is outside the
            // canvas.
            e.Pointer.Capture(mCanvas);
        }

        void Canvas_PointerMoved(object sender, PointerEventArgs e)
        {
            if (!mbIsPanning)
                return;

            Point point = e.GetPosition(mCanvas);
            // The movement is in viewport pixels, e.g. dragging 10 pixels right adds 10 to
            // Offset.X and moves the content right by 10 pixels.
            mZoom.Offset = mZoom.Offset + (point - mLastPoint);
            // Measuring from the last point means each move adds only its own step.
            mLastPoint = point;
        }

        void Canvas_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            if (!mbIsPanning)
                return;

            mbIsPanning = false;
            e.Pointer.Capture(null);
        }

        bool mbIsPanning;
        Point mLastPoint;

        readonly VirtualCanvas mCanvas;
        readonly BrExZoom mZoom;
    }
}
