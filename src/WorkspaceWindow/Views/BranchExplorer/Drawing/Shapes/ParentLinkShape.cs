/*
 * Draws the connector from a parent rectangle to a child rectangle as one unfilled path that takes
 * no pointer hits. Source and Destination must be set before the geometry is first read, because
 * DefiningGeometry caches the path built from them until InvalidateGeometry runs. Render picks the
 * pen: the merge-interval pen while the link is highlighted by a merge link interval, and
 * otherwise the parent-link pen chosen by IsRelevantLink.
 */
using System;

using Avalonia;
using Avalonia.Media;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common.Threading;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    /// <summary>
    /// The line from a parent (Source) to its child (Destination): straight along a branch, and
    /// down (or up) then along to a branch started from another. Dashed when it skips changesets
    /// not drawn; in the merge's colour while a selected merge link highlights its interval.
    /// </summary>
    internal class ParentLinkShape : BrExShape
    {
        internal Rect Source { get; set; }
        internal Rect Destination { get; set; }
        internal bool IsRelevantLink { get; set; }

        internal ParentLinkShape(VirtualShape virtualShape)
            : base(virtualShape)
        {
            // Presses fall through to the shapes underneath.
            IsHitTestVisible = false;
        }

        protected override Geometry CreateDefiningGeometry()
        {
            StreamGeometry result = new StreamGeometry();

            using (StreamGeometryContext context = result.Open())
            {
                // Centres less than 1 pixel apart vertically count as the same row, giving a
                // straight line from the source's right edge to the destination's left edge.
                if (Math.Abs(Source.Center.Y - Destination.Center.Y) < 1)
                {
                    context.BeginFigure(new Point(Source.Right, Source.Center.Y), false);
                    context.LineTo(new Point(Destination.Left, Destination.Center.Y));
                    context.EndFigure(false);
                    return result;
                }

                // For example, source (0,0,30,30) and destination (100,80,30,30) give sign 1: a
                // drop from (15,30) to (15,87), a curve round (15,95) to (23,95), then a line to
                // (100,95).
                double sign = Math.Sign(Destination.Center.Y - Source.Center.Y);
                Point start = new Point(Source.Center.X, Source.Center.Y + sign * Source.Height / 2);
                Point corner = new Point(Source.Center.X, Destination.Center.Y);
                Point end = new Point(Destination.Left, Destination.Center.Y);

                context.BeginFigure(start, false);
                context.LineTo(new Point(corner.X, corner.Y - sign * CORNER));
                // The turn always heads toward +x, into the destination's left edge.
                context.QuadraticBezierTo(corner, new Point(corner.X + CORNER, corner.Y));
                context.LineTo(end);
                context.EndFigure(false);
            }

            return result;
        }

        public override void Render(DrawingContext context)
        {
            try
            {
                base.Render(context);

                // Cross-branch links are hidden when that display option is off; links of other
                // types always draw.
                if (VirtualShape.ShapeType == ShapeType.BranchParentLink &&
                    !DisplayOptions.DisplayCrossBranchChangesetLinks)
                    return;

                ChangesetParentLinkVirtualShape linkShape =
                    VirtualShape as ChangesetParentLinkVirtualShape;

                IPen pen = linkShape != null && linkShape.IsHighlightedByMergeLinkInterval ?
                    BrExPens.MergeLink.GetPen(linkShape.MergeLinkInvervalType, false, false, true) :
                    BrExPens.Changeset.GetParentLinkPen(IsRelevantLink);

                context.DrawGeometry(null, pen, DefiningGeometry);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        const double CORNER = 8;
    }
}
