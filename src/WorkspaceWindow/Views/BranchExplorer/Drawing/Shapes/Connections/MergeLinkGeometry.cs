/*
 * Computes the path of a merge arrow between two rectangles as a cubic curve plus a filled
 * triangular head. GetConnectionPoints picks the facing sides by comparing the horizontal and
 * vertical distances between the centres. Build then pulls both control points straight out from
 * those sides by half the larger distance, so the curve leaves and arrives perpendicular to them.
 * It aims the head from the last control point to the tip.
 */
using System;

using Avalonia;
using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Connections
{
    /// <summary>
    /// A merge arrow: a curve from the source changeset to the destination changeset, leaving and
    /// entering on the sides that face each other, and a head at the destination.
    /// </summary>
    internal class MergeLinkGeometry
    {
        internal Geometry Geometry { get; private set; }
        internal Geometry ArrowGeometry { get; private set; }

        internal static MergeLinkGeometry Build(Rect source, Rect destination)
        {
            // For example, source (0,0,30,30) and destination (100,10,30,30) give the points
            // (30,15) and (100,25). The bend is 70 / 2 = 35, so the control points are (65,15) and
            // (65,25).
            ConnectionPoints points = GetConnectionPoints(source, destination);

            Vector direction = points.Destination - points.Source;
            double bend = Math.Max(Math.Abs(direction.X), Math.Abs(direction.Y)) / 2;
            bool bVertical = Math.Abs(direction.Y) > Math.Abs(direction.X);

            Point control1 = bVertical ?
                new Point(points.Source.X, points.Source.Y + Math.Sign(direction.Y) * bend) :
                new Point(points.Source.X + Math.Sign(direction.X) * bend, points.Source.Y);
            Point control2 = bVertical ?
                new Point(points.Destination.X, points.Destination.Y - Math.Sign(direction.Y) * bend) :
                new Point(points.Destination.X - Math.Sign(direction.X) * bend, points.Destination.Y);

            StreamGeometry line = new StreamGeometry();
            using (StreamGeometryContext context = line.Open())
            {
                context.BeginFigure(points.Source, false);
                context.CubicBezierTo(control1, control2, points.Destination);
                context.EndFigure(false);
            }

            // Aiming from control2 makes the head follow the curve's tangent at the tip; in the
            // example it points along +x from a base at (90,25).
            return new MergeLinkGeometry
            {
                Geometry = line,
                ArrowGeometry = BuildArrowHead(control2, points.Destination)
            };
        }

        internal static ConnectionPoints GetConnectionPoints(Rect source, Rect destination)
        {
            Point sourceCenter = source.Center;
            Point destinationCenter = destination.Center;
            Vector direction = destinationCenter - sourceCenter;

            ConnectionPoints result = new ConnectionPoints();

            // The vertical case wins only when its distance is strictly larger, so the sign here
            // is never zero.
            if (Math.Abs(direction.Y) > Math.Abs(direction.X))
            {
                double sign = Math.Sign(direction.Y);
                result.Source = new Point(sourceCenter.X, sourceCenter.Y + sign * source.Height / 2);
                result.Destination = new Point(destinationCenter.X, destinationCenter.Y - sign * destination.Height / 2);
                return result;
            }

            // X can be zero here only when both centres coincide. The sign then defaults to 1,
            // putting the source point on the source's right edge and the destination point on the
            // destination's left edge.
            double signX = direction.X == 0 ? 1 : Math.Sign(direction.X);
            result.Source = new Point(sourceCenter.X + signX * source.Width / 2, sourceCenter.Y);
            result.Destination = new Point(destinationCenter.X - signX * destination.Width / 2, destinationCenter.Y);
            return result;
        }

        static Geometry BuildArrowHead(Point from, Point tip)
        {
            Vector direction = tip - from;
            double length = Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y);

            // Coincident points give no direction, so the head falls back to pointing along +x
            // instead of dividing by zero.
            if (length == 0)
                direction = new Vector(1, 0);
            else
                direction = direction / length;

            Vector normal = new Vector(-direction.Y, direction.X);
            Point basePoint = tip - direction * ARROW_LENGTH;

            StreamGeometry result = new StreamGeometry();
            using (StreamGeometryContext context = result.Open())
            {
                context.BeginFigure(tip, true);
                // The base corners lie ARROW_WIDTH / 2 = 4.5 on either side of the axis, 10 back
                // from the tip, which gives (90,29.5) and (90,20.5) in the example.
                context.LineTo(basePoint + normal * ARROW_WIDTH / 2);
                context.LineTo(basePoint - normal * ARROW_WIDTH / 2);
                context.EndFigure(true);
            }

            return result;
        }

        const double ARROW_LENGTH = 10;
        const double ARROW_WIDTH = 9;
    }
}
