/*
 * A Canvas that keeps the VirtualCanvas it was built with and an assignable layout, and offers
 * helpers that scan its Children and return new lists of the shapes of one type, in child order.
 */
using System.Collections.Generic;

using Avalonia.Collections;
using Avalonia.Controls;

using Codice.Client.BaseCommands.BranchExplorer.Layout;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    internal class BrExCanvas: Canvas
    {
        internal VirtualCanvas VirtualCanvas { get { return mVirtualCanvas; } }

        internal BrExLayout Layout;

        internal BrExCanvas(VirtualCanvas virtualCanvas)
        {
            mVirtualCanvas = virtualCanvas;
        }

        /// <summary>
        /// Children that are not BrExShape are skipped; an empty canvas yields an empty list.
        /// </summary>
        internal List<BrExShape> GetShapes()
        {
            var result = new List<BrExShape>();

            foreach (var child in Children)
            {
                if (child is not BrExShape shape)
                    continue;

                result.Add(shape);
            }

            return result;
        }

        /// <summary>
        /// Same scan, keeping only ChangesetShape children.
        /// </summary>
        internal List<ChangesetShape> GetChangesetShapes()
        {
            var result = new List<ChangesetShape>();

            foreach (var child in Children)
            {
                if (child is ChangesetShape changesetShape)
                    result.Add(changesetShape);
            }

            return result;
        }

        VirtualCanvas mVirtualCanvas;
    }
}
