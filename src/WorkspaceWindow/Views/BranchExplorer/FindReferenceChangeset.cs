using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    /// <summary>
    /// The changeset a layout change keeps in place on screen: among the changesets drawn now
    /// (the ones in view), the leftmost one, the topmost when several share a column.
    /// </summary>
    internal static class FindReferenceChangeset
    {
        internal static ChangesetDrawInfo FromChangesetShapes(List<ChangesetShape> shapes)
        {
            ChangesetDrawInfo result = null;

            foreach (ChangesetShape shape in shapes)
            {
                ChangesetDrawInfo drawInfo = shape.ChangesetDraw;

                if (drawInfo == null)
                    continue;

                if (result == null ||
                    drawInfo.Bounds.X < result.Bounds.X ||
                    (drawInfo.Bounds.X == result.Bounds.X && drawInfo.Bounds.Y < result.Bounds.Y))
                    result = drawInfo;
            }

            return result;
        }
    }
}
