/*
 * Zooms and scrolls the diagram by writing the shared scale and translate transforms. Zoom changes
 * are clamped and keep a chosen viewport point fixed under the pointer or centre. Scrolling works
 * out a new Offset from the visible area in canvas units. An Offset write goes through the scroll
 * viewer's content when that is a logical scrollable, otherwise straight to the translate. Ctrl
 * with the mouse wheel is caught in the tunnel phase, and Dispose removes that handler.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Configuration;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Zoom
{
    /// <summary>
    /// Zoom and scroll of the diagram through the shared scale and translate transforms. Offset is
    /// the translate, so it is zero or negative; Ctrl and the mouse wheel zoom around the pointer.
    /// </summary>
    internal class BrExZoom
    {
        internal double ZoomLevel { get { return mScale.ScaleX; } }

        internal Point Offset
        {
            get { return new Point(mTranslate.X, mTranslate.Y); }
            set
            {
                ILogicalScrollable scrollable = mScrollViewer.Content as ILogicalScrollable;

                if (scrollable != null)
                {
                    // The scroll offset is the translate negated, e.g. translate (−400,−120)
                    // becomes offset (400,120); the translate is not written in this case.
                    scrollable.Offset = new Vector(-value.X, -value.Y);
                    scrollable.RaiseScrollInvalidated(EventArgs.Empty);
                    return;
                }

                mTranslate.X = value.X;
                mTranslate.Y = value.Y;
            }
        }

        internal BrExZoom(
            WorkspaceInfo wkInfo,
            ScrollViewer scrollViewer,
            ScaleTransform scale,
            TranslateTransform translate,
            BrExCanvas canvas)
        {
            mWkInfo = wkInfo;
            mScrollViewer = scrollViewer;
            mScale = scale;
            mTranslate = translate;
            mCanvas = canvas;

            // Tunnelling sees the wheel before the scroll viewer does, and marking it handled
            // keeps Ctrl with the wheel from also scrolling.
            mScrollViewer.AddHandler(
                InputElement.PointerWheelChangedEvent, ScrollViewer_PointerWheelChanged,
                RoutingStrategies.Tunnel);
        }

        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        internal void InitializeZoomLevel()
        {
            // Resets to 100% around the viewport centre.
            SetZoomLevel(1.0, GetViewportCenter());
        }

        internal void ZoomIn()
        {
            // Each step multiplies by 1.2, e.g. 1.0 → 1.2 → 1.44; zooming out from 1.0 gives about
            // 0.833.
            SetZoomLevel(ZoomLevel * ZOOM_STEP, GetViewportCenter());
        }

        internal void ZoomOut()
        {
            SetZoomLevel(ZoomLevel / ZOOM_STEP, GetViewportCenter());
        }

        internal void ScrollIntoView(Rect bounds, bool animate)
        {
            Rect visible = GetVisibleRect();
            // MARGIN is in canvas units because it is added after the zoom has been undone.
            Rect target = bounds.Inflate(MARGIN);

            if (visible.Contains(target))
                return;

            double x = visible.X;
            double y = visible.Y;

            // Scrolls as little as needed. For example, with the visible area at x 0–500 and the
            // target at 480–620, x becomes 120.
            if (target.Right > visible.Right)
                x = target.Right - visible.Width;
            // This check comes after the right-edge one, so a target wider than the view shows its
            // left edge.
            if (target.X < x)
                x = target.X;

            if (target.Bottom > visible.Bottom)
                y = target.Bottom - visible.Height;
            if (target.Y < y)
                y = target.Y;

            // Canvas coordinates go back to a translate by multiplying by the zoom and negating.
            Offset = new Point(-x * ZoomLevel, -y * ZoomLevel);
        }

        internal void ScrollToCenter(Rect bounds, bool animate)
        {
            Rect visible = GetVisibleRect();

            // Example: with a 400-wide visible area, a centre at x=1000 and zoom 2, the left edge
            // is 800 and Offset.X is −1600.
            Offset = new Point(
                -(bounds.Center.X - visible.Width / 2) * ZoomLevel,
                -(bounds.Center.Y - visible.Height / 2) * ZoomLevel);
        }

        internal void Dispose()
        {
            mScrollViewer.RemoveHandler(
                InputElement.PointerWheelChangedEvent, ScrollViewer_PointerWheelChanged);
        }

        void ScrollViewer_PointerWheelChanged(object sender, PointerWheelEventArgs e)
        {
            if (!e.KeyModifiers.HasFlag(KeyModifiers.Control))
                return;

            // Only the sign of the wheel delta counts, so each event zooms by exactly one step.
            double zoomLevel = e.Delta.Y > 0 ? ZoomLevel * ZOOM_STEP : ZoomLevel / ZOOM_STEP;
            SetZoomLevel(zoomLevel, e.GetPosition(mScrollViewer));
            e.Handled = true;
        }

        // Keeps the canvas point under the given viewport point where it is.
        void SetZoomLevel(double zoomLevel, Point viewportPoint)
        {
            // Limited to 0.1–4.0, so zooming past either end stops there.
            zoomLevel = Math.Clamp(zoomLevel, MIN_ZOOM, MAX_ZOOM);

            // Uses the old zoom, read before the scale is changed below. Example: viewport x 200,
            // translate −100 and zoom 1 give canvas x 300.
            double canvasX = (viewportPoint.X - mTranslate.X) / ZoomLevel;
            double canvasY = (viewportPoint.Y - mTranslate.Y) / ZoomLevel;

            mScale.ScaleX = zoomLevel;
            mScale.ScaleY = zoomLevel;

            // Continuing the example, a new zoom of 1.2 gives 200 − 300×1.2 = −160, and canvas x
            // 300 stays under viewport x 200.
            Offset = new Point(
                viewportPoint.X - canvasX * zoomLevel,
                viewportPoint.Y - canvasY * zoomLevel);
        }

        Rect GetVisibleRect()
        {
            // The same conversion as VirtualCanvas.GetVisibleRectStrict, but sized by the scroll
            // viewer's viewport.
            return new Rect(
                -mTranslate.X / ZoomLevel,
                -mTranslate.Y / ZoomLevel,
                mScrollViewer.Viewport.Width / ZoomLevel,
                mScrollViewer.Viewport.Height / ZoomLevel);
        }

        Point GetViewportCenter()
        {
            return new Point(mScrollViewer.Viewport.Width / 2, mScrollViewer.Viewport.Height / 2);
        }

        /// <summary>
        /// The factor for each zoom step in or out.
        /// </summary>
        const double ZOOM_STEP = 1.2;
        const double MIN_ZOOM = 0.1;
        const double MAX_ZOOM = 4.0;
        const double MARGIN = 40;

        WorkspaceUIConfiguration mConfig;

        readonly WorkspaceInfo mWkInfo;
        readonly ScrollViewer mScrollViewer;
        readonly ScaleTransform mScale;
        readonly TranslateTransform mTranslate;
        readonly BrExCanvas mCanvas;
    }
}
