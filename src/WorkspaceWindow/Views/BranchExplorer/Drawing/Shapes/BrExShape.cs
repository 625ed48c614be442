/*
 * Base control for every diagram shape: it caches the geometry its subclass builds, sizes itself
 * from that geometry, repaints when IsSelected changes and turns pointer presses into selection
 * calls. The subclass supplies CreateDefiningGeometry and its own Render. DefiningGeometry builds
 * the geometry on its first read and keeps it until InvalidateGeometry clears it. A press walks up
 * the visual tree to the first IBrExShapeClickListener and reports the shape from
 * GetVirtualShapeForSelection to it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    /// <summary>
    /// The visual of a virtual shape while it is on screen, drawn from the geometry its subclass
    /// defines, like a shape whose rendering the subclass owns. A click selects the shape through the
    /// nearest IBrExShapeClickListener up the visual tree; a double click runs its default action.
    /// </summary>
    internal abstract partial class BrExShape : Control
    {
        internal interface IBrExShapeClickListener
        {
            void OnShapeClicked(VirtualShape shape, bool isMultiSelection);
            void OnShapeDoubleClicked();
        }

        internal static readonly StyledProperty<bool> IsSelectedProperty =
            AvaloniaProperty.Register<BrExShape, bool>(nameof(IsSelected));

        internal bool IsSelected
        {
            get { return GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        internal VirtualShape VirtualShape { get { return mVirtualShape; } }

        internal DisplayOptions DisplayOptions { get { return mVirtualShape.DisplayOptions; } }

        internal BranchDrawInfo BranchDraw
        {
            get { return mVirtualShape.DrawInfo as BranchDrawInfo; }
        }

        static BrExShape()
        {
            // Registering IsSelectedProperty here makes every change of IsSelected invalidate the
            // visual, so Render runs again with the new selection look.
            AffectsRender<BrExShape>(IsSelectedProperty);
        }

        protected BrExShape(VirtualShape virtualShape)
        {
            mVirtualShape = virtualShape;
            // The selection state is copied once from the virtual shape; after that it reaches the
            // control only through the IsSelected setter.
            IsSelected = virtualShape.IsSelected;
        }

        internal virtual bool HasContextMenu()
        {
            return false;
        }

        internal virtual void OnScrollChanged()
        {
        }

        internal virtual void Redraw()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// An override that skips base.Dispose leaves the tooltip popups undisposed.
        /// </summary>
        internal virtual void Dispose()
        {
            DisposeTooltipPopup();
        }

        partial void DisposeTooltipPopup();

        /// <summary>
        /// The shape a click on this one selects; a caption selects its branch, for instance.
        /// </summary>
        internal virtual VirtualShape GetVirtualShapeForSelection()
        {
            return mVirtualShape;
        }

        protected Geometry DefiningGeometry
        {
            get
            {
                if (mDefiningGeometry == null)
                    mDefiningGeometry = CreateDefiningGeometry();

                return mDefiningGeometry;
            }
        }

        protected abstract Geometry CreateDefiningGeometry();

        protected void InvalidateGeometry()
        {
            mDefiningGeometry = null;
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>
        /// The desired size reaches from the origin to the geometry's right and bottom edges,
        /// clamped at zero, so a branch bar 200 wide and 40 high measures 200 by 40. Anything drawn
        /// at negative coordinates lies outside this size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Rect bounds = DefiningGeometry.Bounds;
            return new Size(System.Math.Max(bounds.Right, 0), System.Math.Max(bounds.Bottom, 0));
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            IBrExShapeClickListener listener = FindClickListener();

            if (listener == null)
                return;

            PointerPoint point = e.GetCurrentPoint(this);

            if (!point.Properties.IsLeftButtonPressed && !point.Properties.IsRightButtonPressed)
                return;

            VirtualShape shape = GetVirtualShapeForSelection();

            // A right click on a shape already selected keeps the selection for its menu.
            if (shape != null && !(point.Properties.IsRightButtonPressed && shape.IsSelected))
            {
                listener.OnShapeClicked(
                    shape, e.KeyModifiers.HasFlag(KeyModifiers.Control));
            }

            // On a left double click the second press first goes through the selection call above,
            // then asks for the shape's default action. A right double click only selects.
            if (e.ClickCount == 2 && point.Properties.IsLeftButtonPressed)
                listener.OnShapeDoubleClicked();
        }

        IBrExShapeClickListener FindClickListener()
        {
            // The nearest ancestor that implements the listener wins. A shape not yet in a visual
            // tree finds none and ignores presses.
            for (Visual current = this.GetVisualParent(); current != null; current = current.GetVisualParent())
            {
                if (current is IBrExShapeClickListener listener)
                    return listener;
            }

            return null;
        }

        Geometry mDefiningGeometry;

        readonly VirtualShape mVirtualShape;
    }
}
