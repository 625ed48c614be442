/*
 * Builds the whole list of virtual shapes from a layout and gives it to the canvas in one
 * SetVirtualChildren call, which replaces any earlier shapes. Shapes are added in a fixed order:
 * columns and headers, then branches with captions, then changesets with their parent links, then
 * merge links, then labels. The canvas sets stacking from each shape's type. Every shape carries a
 * factory, so no visual is built here.
 */
using System;
using System.Collections.Generic;

using Avalonia;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.Configuration;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    /// <summary>
    /// Turns a layout into the canvas's virtual shapes: columns and their headers, branches with
    /// their captions, parent links, merge links, changesets and labels, as the display options
    /// ask. Each draw info points back to its shape through Visual.
    /// </summary>
    internal static partial class VirtualCanvasFiller
    {
        internal static void Fill(
            VirtualCanvas canvas,
            BrExLayout layout,
            WorkspaceUIConfiguration config,
            ColorProvider colorProvider,
            Func<VirtualShape, BrExShape> createBranchCaption,
            AsyncChangesetCommentResolver commentResolver = null,
            AsyncUserNameResolver userNameResolver = null)
        {
            List<IVirtualChild> shapes = new List<IVirtualChild>();
            // The layout is set on the content canvas before the null check, so a null layout also
            // clears the previous one there.
            canvas.ContentCanvas.Layout = layout;

            // With no layout the canvas gets an empty list, which removes every earlier visual.
            if (layout == null)
            {
                canvas.SetVirtualChildren(shapes);
                return;
            }

            DisplayOptions options = config.DisplayOptions;

            foreach (ColumnDrawInfo column in layout.ColumnDraws)
            {
                shapes.Add(new VirtualShape(ShapeType.Column, column, ToRect(column.Bounds),
                    options, shape => new ColumnShape(shape)));
                // Each column gives two shapes with the same draw info and bounds, so the header
                // can take z-index 50 above everything while the column body stays at 0.
                shapes.Add(new VirtualShape(ShapeType.ColumnHeader, column, ToRect(column.Bounds),
                    options, shape => new ColumnHeaderShape(shape)));
            }

            foreach (BranchDrawInfo branch in layout.BranchDraws)
                AddBranch(shapes, branch, options, colorProvider, createBranchCaption);

            foreach (ChangesetDrawInfo changeset in layout.ChangesetDraws)
                AddChangeset(shapes, changeset, options, colorProvider, commentResolver, userNameResolver);

            // Every shape is added: those the display options turn off draw nothing, so that
            // changing an option only needs a redraw.
            AddMergeLinks(shapes, layout, options);
            AddLabels(shapes, layout, options, colorProvider);

            canvas.SetVirtualChildren(shapes);
        }

        static void AddBranch(
            List<IVirtualChild> shapes,
            BranchDrawInfo branch,
            DisplayOptions options,
            ColorProvider colorProvider,
            Func<VirtualShape, BrExShape> createBranchCaption)
        {
            VirtualShape shape = new VirtualShape(
                ShapeType.Branch,
                branch, ToRect(branch.Bounds), options, s => new BranchShape(s, colorProvider));
            // Only the branch body is stored back on the draw info, not the caption.
            branch.Visual = shape;
            shapes.Add(shape);

            // Without a caption factory no caption shapes are added at all.
            if (createBranchCaption != null)
            {
                Rect bounds = ToRect(branch.Bounds);
                // The caption's area reaches HIT_TOP_EXTRA above the branch and HIT_RIGHT_EXTRA
                // past its right edge. Adding the same amount to the height keeps the bottom edge
                // where it was.
                shapes.Add(new VirtualShape(ShapeType.BranchCaption, branch,
                    new Rect(bounds.X, bounds.Y - BranchCaptionShape.HIT_TOP_EXTRA,
                        bounds.Width + BranchCaptionShape.HIT_RIGHT_EXTRA,
                        bounds.Height + BranchCaptionShape.HIT_TOP_EXTRA),
                    options, createBranchCaption));
            }

            // An empty branch hangs from the changeset it starts at.
            if (branch.IsEmpty() && branch.BaseChangeset != null)
                shapes.Add(BuildParentLink(ShapeType.BranchParentLink, null,
                    branch.BaseChangeset.Bounds, branch.Bounds, false, options));
        }

        static void AddChangeset(
            List<IVirtualChild> shapes,
            ChangesetDrawInfo changeset,
            DisplayOptions options,
            ColorProvider colorProvider,
            AsyncChangesetCommentResolver commentResolver,
            AsyncUserNameResolver userNameResolver)
        {
            VirtualShape shape = new VirtualShape(ShapeType.Changeset, changeset,
                ToRect(changeset.Bounds), options,
                s => new ChangesetShape(s, colorProvider, commentResolver, userNameResolver));
            changeset.Visual = shape;
            shapes.Add(shape);

            // With only relevant changesets shown, the link goes to the relevant parent. Otherwise
            // it goes to the direct parent, falling back to the relevant one when the direct
            // parent is null.
            ChangesetDrawInfo parent = options.DisplayOnlyRelevantChangesets ?
                changeset.RelevantParent : changeset.Parent;

            if (parent == null)
                parent = changeset.RelevantParent;

            // A changeset with neither parent, such as the first one, gets no parent link.
            if (parent == null)
                return;

            // Branches are compared by reference, and a parent on another branch makes the link a
            // BranchParentLink.
            bool bIsCrossBranch = parent.Branch != changeset.Branch;

            // The link counts as relevant whenever the chosen parent is not the direct parent,
            // e.g. when hidden changesets in between are skipped.
            VirtualShape link = BuildParentLink(
                bIsCrossBranch ? ShapeType.BranchParentLink : ShapeType.ChangesetParentLink,
                changeset, parent.Bounds, changeset.Bounds, parent != changeset.Parent, options);
            changeset.ParentLinkVisual = link;
            shapes.Add(link);
        }

        static VirtualShape BuildParentLink(
            ShapeType shapeType,
            ChangesetDrawInfo changeset,
            BrExRectangle source,
            BrExRectangle destination,
            bool bIsRelevantLink,
            DisplayOptions options)
        {
            Rect bounds = ToRect(BrExConnectionRectangle.CreateConnectionRectangle(source, destination))
                .Inflate(LINK_MARGIN);

            // Built as a ChangesetParentLinkVirtualShape so that a selected merge link can
            // highlight it.
            return new ChangesetParentLinkVirtualShape(shapeType, changeset, bounds, options,
                s => new ParentLinkShape(s)
                {
                    Source = ToRect(source).Translate(-bounds.Position),
                    Destination = ToRect(destination).Translate(-bounds.Position),
                    IsRelevantLink = bIsRelevantLink
                });
        }

        // In VirtualCanvasFiller.LabelsAndLinks.cs, built with the label and merge link shapes.
        static partial void AddMergeLinks(
            List<IVirtualChild> shapes, BrExLayout layout, DisplayOptions options);

        static partial void AddLabels(
            List<IVirtualChild> shapes, BrExLayout layout, DisplayOptions options,
            ColorProvider colorProvider);

        /// <summary>
        /// Uses the same conversion as VirtualShape, so filler bounds and navigation bounds agree.
        /// </summary>
        static Rect ToRect(BrExRectangle rectangle)
        {
            return VirtualShape.ToRect(rectangle);
        }

        /// <summary>
        /// Also used by the merge links in the other part of this class.
        /// </summary>
        const double LINK_MARGIN = 40;
    }
}
