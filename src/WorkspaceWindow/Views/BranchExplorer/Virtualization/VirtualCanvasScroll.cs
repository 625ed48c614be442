/*
 * Connects a VirtualCanvas to Avalonia's logical scrolling. The scroll offset is stored in a
 * shared TranslateTransform, and the extent and small scroll step are sized by a shared
 * ScaleTransform. The constructor makes itself the canvas's scroll owner and docks the canvas as
 * its only child. After that, the canvas is told to refresh whenever either transform reports a
 * change. BringIntoView passes requests to the zoom object once SetBrExZoom has supplied one.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Zoom;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    internal class VirtualCanvasScroll : DockPanel, ILogicalScrollable
    {
        public bool IsLogicalScrollEnabled => true;

        internal VirtualCanvasScroll(
            ScaleTransform scale,
            TranslateTransform translate,
            VirtualCanvas canvas)
        {
            mScale = scale;
            mTranslate = translate;
            // The small step is in unscaled canvas units, and ScrollSize multiplies it by the
            // current scale, so at ScaleX 0.5 a horizontal step is 125.
            mSmallScrollIncrement = new Avalonia.Size(250, 32);

            mCanvas = canvas;
            mCanvas.ScrollOwner = this;

            mTranslate.Changed += OnTranslateChanged;
            mScale.Changed += OnScaleChanged;

            this.Children.Add(mCanvas);
        }

        public void SetBrExZoom(BrExZoom zoom)
        {
            mZoom = zoom;
        }

        public event EventHandler ScrollInvalidated;

        public void RaiseScrollInvalidated(System.EventArgs e)
        {
            ScrollInvalidated?.Invoke(this, e);
        }

        public Control GetControlInDirection(
            Avalonia.Input.NavigationDirection direction, Control from)
        {
            return null;
        }

        public bool CanHorizontallyScroll
        {
            get { return mbCanHorizontallyScroll; }
            set { mbCanHorizontallyScroll = value; }
        }

        public bool CanVerticallyScroll
        {
            get { return mbCanVerticallyScroll; }
            set { mbCanVerticallyScroll = value; }
        }

        /// <summary>
        /// Converts the canvas content size to scaled units; for example, 2000 wide at scale 1.5
        /// gives 3000.
        /// </summary>
        public Avalonia.Size Extent
        {
            get
            {
                return new Avalonia.Size(
                    mCanvas.ExtentSize.Width * mScale.ScaleX,
                    mCanvas.ExtentSize.Height * mScale.ScaleY);
            }
        }

        public Avalonia.Size ScrollSize
        {
            get
            {
                return new Avalonia.Size(
                    mSmallScrollIncrement.Width * mScale.ScaleX,
                    mSmallScrollIncrement.Height * mScale.ScaleY);
            }
        }

        public Avalonia.Size PageScrollSize
        {
            get { return mCanvas.ViewPortSize; }
        }

        public bool BringIntoView(Control target, Avalonia.Rect targetRect)
        {
            // Requests that target the canvas itself are ignored, and nothing scrolls before a
            // zoom is set, yet true is still returned.
            if (mZoom != null && target != mCanvas)
            {
                mZoom.ScrollIntoView(targetRect, true);
            }
            return true;
        }

        public Avalonia.Vector Offset
        {
            // The offset is the negated translation: content moved left by 300 reads as scrolled
            // 300 right.
            get { return new Avalonia.Vector(-mTranslate.X, -mTranslate.Y); }
            set
            {
                // Clamps to the range 0 to extent minus viewport; for example, extent 3000,
                // viewport 800 and request 2500 gives 2200. When the content is smaller than the
                // viewport, the upper bound is negative and Max yields 0.
                double clampedX = Math.Max(Math.Min(value.X, Extent.Width - Viewport.Width), 0);
                mTranslate.X = -clampedX;

                double clampedY = Math.Max(Math.Min(value.Y, Extent.Height - Viewport.Height), 0);
                mTranslate.Y = -clampedY;

                mCanvas.OnScrollChanged();
            }
        }

        public Avalonia.Size Viewport
        {
            get { return new Avalonia.Size(mCanvas.ViewPortSize.Width, mCanvas.ViewPortSize.Height); }
        }

        /// <summary>
        /// Keeps the canvas in step when other code changes the transforms directly.
        /// </summary>
        void OnTranslateChanged(object sender, EventArgs e)
        {
            mCanvas.OnScrollChanged();
        }

        void OnScaleChanged(object sender, EventArgs e)
        {
            mCanvas.OnScrollChanged();
        }

        VirtualCanvas mCanvas;
        ScaleTransform mScale;
        TranslateTransform mTranslate;
        Avalonia.Size mSmallScrollIncrement;
        BrExZoom mZoom;

        bool mbCanHorizontallyScroll = false;
        bool mbCanVerticallyScroll = false;
    }
}
