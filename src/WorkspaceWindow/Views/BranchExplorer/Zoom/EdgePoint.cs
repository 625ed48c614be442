/*
 * Snaps a point to the area's edges when it lies within 50 screen pixels of them; null stays null.
 */
using Avalonia;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Zoom
{
    internal static class EdgePoint
    {
        internal static Point? GetEdgePoint(
            Point? point,
            double width,
            double height,
            double zoomLevel)
        {
            if (!point.HasValue)
                return null;

            double x = point.Value.X;
            double y = point.Value.Y;

            // The margin is converted to canvas units: at zoom 2 it is 25, so X 20 becomes 0.
            if (point.Value.X < EDGE_POINT_PIXELS / zoomLevel)
                x = 0;

            if (point.Value.Y < EDGE_POINT_PIXELS / zoomLevel)
                y = 0;

            // Runs after the near-edge test, so the far edge wins when both match.
            if (point.Value.X + EDGE_POINT_PIXELS / zoomLevel > width)
                x = width;

            if (point.Value.Y + EDGE_POINT_PIXELS / zoomLevel > height)
                y = height;

            return new Point(x, y);
        }

        const double EDGE_POINT_PIXELS = 50;
    }
}
