using System;

using Avalonia;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.CM.Common;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    /// <summary>
    /// The link from a changeset to its parent. A selected merge link highlights the links of the
    /// changesets in its interval, in the colour of its merge type.
    /// </summary>
    internal class ChangesetParentLinkVirtualShape : VirtualShape
    {
        internal bool IsHighlightedByMergeLinkInterval
        {
            get { return mbIsHighlighted; }
            set
            {
                mbIsHighlighted = value;

                if (Visual != null)
                    Visual.InvalidateVisual();
            }
        }

        internal MergeType MergeLinkInvervalType { get; set; }

        internal ChangesetParentLinkVirtualShape(
            ShapeType shapeType,
            ChangesetDrawInfo drawInfo,
            Rect bounds,
            DisplayOptions displayOptions,
            Func<VirtualShape, BrExShape> createVisual)
            : base(shapeType, drawInfo, bounds, displayOptions, createVisual)
        {
        }

        bool mbIsHighlighted;
    }
}
