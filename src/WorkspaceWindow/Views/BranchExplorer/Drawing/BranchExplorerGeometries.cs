using Avalonia;
using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing
{
    /// <summary>
    /// Shared geometries of the diagram, in the coordinates of the shape that draws them.
    /// </summary>
    internal static class BranchExplorerGeometries
    {
        // A ring around a 30-wide changeset, in a 58x58 box centred on the changeset.
        internal static readonly Geometry Label = new EllipseGeometry(new Rect(7, 7, 44, 44));

        internal static readonly Geometry Changeset = new EllipseGeometry(new Rect(0, 0, 30, 30));

        // A small house drawn inside the workspace's changeset.
        internal static readonly Geometry Home = Geometry.Parse(
            "M 15,8 L 22,14 L 20,14 L 20,21 L 10,21 L 10,14 L 8,14 Z");
    }
}
