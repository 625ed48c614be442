/*
 * Draws only the part of the diagram in view. SetVirtualChildren stores every object with its
 * bounds and computes the extent. RealizeVisuals then builds visuals only for children whose
 * bounds meet the visible area plus a margin, and removes and disposes those that leave it. The
 * visuals sit on a content canvas whose render transform is the shared scale followed by the
 * shared translate. New children, scrolling and resizing each run realization again. The visuals
 * listener is told once after each new set of children, and the update listener is asked for a
 * delayed update after each scroll.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    /// <summary>
    /// Holds every object of the diagram as a virtual child and gives a visual, on its content
    /// canvas, only to the children whose bounds meet the visible area. The content canvas is
    /// scaled and translated by the zoom and the scroll.
    /// </summary>
    internal class VirtualCanvas : Panel
    {
        internal BrExCanvas ContentCanvas { get { return mContentCanvas; } }

        internal List<IVirtualChild> VirtualChildren { get { return mVirtualChildren; } }

        /// <summary>
        /// Reads ScaleX alone; this is right while the scale stays uniform, as
        /// BrExZoom.SetZoomLevel keeps it.
        /// </summary>
        internal double ZoomLevel { get { return mScale.ScaleX; } }

        internal VirtualCanvasScroll ScrollOwner { get; set; }

        internal Size ExtentSize { get { return mExtentSize; } }

        /// <summary>
        /// The viewport is this panel's own size, so it is zero until the first layout pass.
        /// </summary>
        internal Size ViewPortSize { get { return Bounds.Size; } }

        internal VirtualCanvas(
            ScaleTransform scale,
            TranslateTransform translate,
            IVirtualCanvasUpdateVisualsListener visualsListener,
            IVirtualCanvasUpdateListener updateListener)
        {
            mScale = scale;
            mTranslate = translate;
            mVisualsListener = visualsListener;
            mUpdateListener = updateListener;

            ClipToBounds = true;

            mContentCanvas = new BrExCanvas(this);
            TransformGroup transform = new TransformGroup();
            // Scale is added before translate, so the translate is applied after scaling and is in
            // viewport pixels, not canvas units.
            transform.Children.Add(mScale);
            transform.Children.Add(mTranslate);
            mContentCanvas.RenderTransform = transform;
            // Scaling from the top-left keeps canvas point (0,0) fixed, which the visible-rect
            // arithmetic relies on.
            mContentCanvas.RenderTransformOrigin = RelativePoint.TopLeft;

            Children.Add(mContentCanvas);
        }

        internal void SetVirtualChildren(List<IVirtualChild> children)
        {
            // The old visuals must leave the content canvas before the list is replaced, or they
            // would stay drawn with no child left to remove them.
            foreach (IVirtualChild child in mVirtualChildren)
                RemoveVisual(child);

            mVirtualChildren = children;
            mbIsVisualsUpdatePending = true;

            // The extent runs from (0,0) to the largest right and bottom edges, e.g. children
            // ending at x=800 and y=1200 give 800×1200. An empty list gives 0×0.
            double width = 0;
            double height = 0;
            foreach (IVirtualChild child in children)
            {
                width = Math.Max(width, child.Bounds.Right);
                height = Math.Max(height, child.Bounds.Bottom);
            }
            mExtentSize = new Size(width, height);

            // Lets the scroll owner pick up the new extent for its scrollbars.
            if (ScrollOwner != null)
                ScrollOwner.RaiseScrollInvalidated(EventArgs.Empty);

            RealizeVisuals();
        }

        /// <summary>
        /// The visible area in canvas coordinates: the viewport with the scroll and zoom undone.
        /// </summary>
        internal Rect GetVisibleRectStrict()
        {
            // A zero scale is treated as 1 so the divisions below cannot divide by zero.
            double scaleX = mScale.ScaleX == 0 ? 1 : mScale.ScaleX;
            double scaleY = mScale.ScaleY == 0 ? 1 : mScale.ScaleY;

            // Example: at scale 2 with translate X −400 and a 1000-pixel-wide viewport, the
            // visible area starts at canvas x=200 and is 500 wide.
            return new Rect(
                -mTranslate.X / scaleX,
                -mTranslate.Y / scaleY,
                ViewPortSize.Width / scaleX,
                ViewPortSize.Height / scaleY);
        }

        internal void OnScrollChanged()
        {
            // Realization runs before the shapes are notified, so the loop works on the content
            // canvas as it stands for the new position.
            RealizeVisuals();

            foreach (BrExShape shape in mContentCanvas.GetShapes())
                shape.OnScrollChanged();

            if (mUpdateListener != null)
                mUpdateListener.OnDelayedCanvasUpdate();
        }

        internal void Redraw()
        {
            foreach (BrExShape shape in mContentCanvas.GetShapes())
                shape.Redraw();
        }

        internal void Dispose()
        {
            // Leaves an empty list, so a later SetVirtualChildren or Dispose finds nothing left to
            // remove.
            foreach (IVirtualChild child in mVirtualChildren)
                RemoveVisual(child);

            mVirtualChildren = new List<IVirtualChild>();
        }

        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            base.OnSizeChanged(e);

            // A resize changes the viewport, so both the scroll extent and the set of visible
            // children can change.
            if (ScrollOwner != null)
                ScrollOwner.RaiseScrollInvalidated(EventArgs.Empty);

            RealizeVisuals();
        }

        void RealizeVisuals()
        {
            // Before the first layout pass there is no viewport, so nothing is realized yet.
            if (ViewPortSize.Width <= 0 || ViewPortSize.Height <= 0)
                return;

            // The margin is in canvas units, e.g. a visible area (200,0,500,400) becomes
            // (100,−100,700,600), so shapes are built just before they scroll in.
            Rect visible = GetVisibleRectStrict().Inflate(VISIBLE_MARGIN);

            foreach (IVirtualChild child in mVirtualChildren)
            {
                bool bIsVisible = visible.Intersects(child.Bounds);

                if (bIsVisible && child.Visual == null)
                {
                    // CreateVisual returns the existing visual if there is one; here there is
                    // none.
                    Control visual = child.CreateVisual();
                    Canvas.SetLeft(visual, child.Bounds.X);
                    Canvas.SetTop(visual, child.Bounds.Y);
                    // Every child must be a VirtualShape, because this cast throws otherwise.
                    visual.ZIndex = GetZIndex(((VirtualShape)child).ShapeType);
                    mContentCanvas.Children.Add(visual);
                    continue;
                }

                if (!bIsVisible && child.Visual != null)
                    RemoveVisual(child);
            }

            // Once per new set of children: what the listener does (go home, restore the
            // position) scrolls, which realizes the visuals again.
            if (!mbIsVisualsUpdatePending)
                return;

            // The flag is cleared before the listener runs, so a scroll the listener causes
            // realizes again without calling the listener a second time.
            mbIsVisualsUpdatePending = false;

            if (mVisualsListener != null)
                mVisualsListener.OnVisualsUpdated();
        }

        void RemoveVisual(IVirtualChild child)
        {
            if (child.Visual == null)
                return;

            mContentCanvas.Children.Remove(child.Visual);
            child.DisposeVisual();
        }

        /// <summary>
        /// Higher values draw on top. Merge links (45) sit above changesets (30) and labels (40).
        /// Only column headers (50) are higher. Unlisted types get 0.
        /// </summary>
        internal static int GetZIndex(ShapeType shapeType)
        {
            switch (shapeType)
            {
                case ShapeType.Column: return 0;
                case ShapeType.Branch:
                case ShapeType.EmptyBranch: return 10;
                case ShapeType.BranchCaption: return 15;
                case ShapeType.ChangesetParentLink:
                case ShapeType.BranchParentLink: return 20;
                case ShapeType.MergeLink: return 45;
                case ShapeType.Changeset: return 30;
                case ShapeType.Label: return 40;
                case ShapeType.ColumnHeader: return 50;
            }

            return 0;
        }

        /// <summary>
        /// In canvas units, because it inflates the rectangle after the zoom has been undone.
        /// </summary>
        const double VISIBLE_MARGIN = 100;

        List<IVirtualChild> mVirtualChildren = new List<IVirtualChild>();
        Size mExtentSize;
        bool mbIsVisualsUpdatePending;

        readonly BrExCanvas mContentCanvas;
        readonly ScaleTransform mScale;
        readonly TranslateTransform mTranslate;
        readonly IVirtualCanvasUpdateVisualsListener mVisualsListener;
        readonly IVirtualCanvasUpdateListener mUpdateListener;
    }
}
