/*
 * Adds the label and merge link shapes. Each shape is stored back on its draw info through Visual.
 * A merge link covers the rectangle that joins its two changesets, grown by a margin.
 */
using System.Collections.Generic;

using Avalonia;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    internal static partial class VirtualCanvasFiller
    {
        static partial void AddLabels(
            List<IVirtualChild> shapes, BrExLayout layout, DisplayOptions options,
            ColorProvider colorProvider)
        {
            foreach (LabelDrawInfo label in layout.LabelDraws)
            {
                // A label uses its own layout bounds; the LabelShape is only built when the label
                // comes into view.
                VirtualShape shape = new VirtualShape(ShapeType.Label, label, ToRect(label.Bounds),
                    options, s => new LabelShape(s, colorProvider));
                label.Visual = shape;
                shapes.Add(shape);
            }
        }

        static partial void AddMergeLinks(
            List<IVirtualChild> shapes, BrExLayout layout, DisplayOptions options)
        {
            foreach (LinkDrawInfo link in layout.MergeLinkDraws)
                AddMergeLink(shapes, link, options);
        }

        static void AddMergeLink(List<IVirtualChild> shapes, LinkDrawInfo link, DisplayOptions options)
        {
            // The connecting rectangle is grown by LINK_MARGIN (40) on every side, e.g. 100×60 at
            // (200,300) becomes 180×140 at (160,260).
            Rect bounds = ToRect(BrExConnectionRectangle.CreateConnectionRectangle(
                link.SourceChangeset.Bounds, link.DestinationChangeset.Bounds)).Inflate(LINK_MARGIN);

            VirtualShape shape = new VirtualShape(ShapeType.MergeLink, link, bounds, options,
                s => new MergeLinkShape(s)
                {
                    Source = ToRect(link.SourceChangeset.Bounds).Translate(-bounds.Position),
                    Destination = ToRect(link.DestinationChangeset.Bounds).Translate(-bounds.Position)
                });
            link.Visual = shape;
            shapes.Add(shape);
        }
    }
}
