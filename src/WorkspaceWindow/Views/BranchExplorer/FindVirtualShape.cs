/*
 * Filters branch explorer virtual children by shape type into new lists, keeping input order.
 */
using System.Collections.Generic;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    internal static class FindVirtualShape
    {
        internal static List<VirtualShape> GetShapesOfType(
            List<IVirtualChild> shapes, ShapeType shapeType)
        {
            List<VirtualShape> shapesFound = new List<VirtualShape>();

            // foreach casts each IVirtualChild to VirtualShape, so every element must be a
            // VirtualShape or the loop throws InvalidCastException.
            foreach (VirtualShape shape in shapes)
            {
                if (shape.ShapeType == shapeType)
                    shapesFound.Add(shape);
            }

            return shapesFound;
        }

        internal static List<VirtualShape> GetShapesOfTypes(
            List<IVirtualChild> shapes, HashSet<ShapeType> shapeTypes)
        {
            List<VirtualShape> shapesFound = new List<VirtualShape>();

            foreach (VirtualShape shape in shapes)
            {
                // An empty set yields an empty list.
                if (shapeTypes.Contains(shape.ShapeType))
                    shapesFound.Add(shape);
            }

            return shapesFound;
        }
    }
}
