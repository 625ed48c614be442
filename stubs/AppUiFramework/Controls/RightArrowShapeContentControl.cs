// Stands in for the UI framework's arrow tail of the topbar's breadcrumb buttons: a triangle
// pointing right, filled with the background of the button it ends, redrawn on a theme change.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace AppUiFramework.Controls
{
    public class RightArrowShapeContentControl : Control
    {
        public RightArrowShapeContentControl()
        {
            Width = ARROW_WIDTH;
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            TemplatedControl owner = this.FindAncestorOfType<TemplatedControl>();
            IBrush brush = owner == null ? null : owner.Background;

            if (brush == null || Bounds.Height <= 0)
                return;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(0, 0), true);
                ctx.LineTo(new Point(Bounds.Width, Bounds.Height / 2));
                ctx.LineTo(new Point(0, Bounds.Height));
                ctx.EndFigure(true);
            }

            context.DrawGeometry(brush, null, geometry);
        }

        const double ARROW_WIDTH = 10;
    }
}
