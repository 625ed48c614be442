/*
 * Draws a branch as a rounded rectangle the size of its draw bounds. The fill is a translucent
 * tint of the colour the ColorProvider picks, and the border is either that colour or the theme's
 * selection colour. The whole drawing sits under one opacity push, and the workspace branch gets a
 * second outline 3 pixels outside the first.
 */
using System;

using Avalonia;
using Avalonia.Media;

using AppUiFramework.Theme;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common.Threading;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    /// <summary>
    /// A branch: a rounded bar behind its changesets, in a light tone of its colour, outlined
    /// twice for the workspace's branch, faded when hidden.
    /// </summary>
    internal class BranchShape : BrExShape
    {
        internal BranchShape(VirtualShape virtualShape, ColorProvider colorProvider)
            : base(virtualShape)
        {
            mColorProvider = colorProvider;
        }

        internal override bool HasContextMenu()
        {
            return true;
        }

        protected override Geometry CreateDefiningGeometry()
        {
            // The rectangle starts at the control's origin, so Bounds supplies only its size; with
            // Width 200 and Height 40 the bar spans 0 to 200 by 0 to 40.
            return new RectangleGeometry(
                new Rect(0, 0, BranchDraw.Bounds.Width, BranchDraw.Bounds.Height),
                CORNER_RADIUS, CORNER_RADIUS);
        }

        public override void Render(DrawingContext context)
        {
            try
            {
                base.Render(context);

                // With branches turned off nothing is drawn, though the shape keeps its measured
                // size.
                if (!DisplayOptions.DisplayBranches)
                    return;

                Color color = mColorProvider.GetBranchColor(BranchDraw);
                // The fill keeps the branch colour's hue at alpha 0x38, which is 56 of 255, about
                // 22 percent cover.
                Color background = Color.FromArgb(BACKGROUND_ALPHA, color.R, color.G, color.B);

                // Selecting a hidden branch shows it at full opacity; any other hidden branch
                // draws at 0.3.
                double opacity = BranchDraw.IsHidden && !IsSelected ? HIDDEN_BRANCH_OPACITY : 1.0;

                using (context.PushOpacity(opacity))
                {
                    context.DrawGeometry(
                        BrExBrushes.Branch.GetBackgroundBrush(background),
                        BrExPens.Branch.GetBorderPen(IsSelected ?
                            ThemeBrushes.GetBrushColor(ThemeBrushes.Name.ChangesetText_Selected) : color),
                        DefiningGeometry);

                    if (BranchDraw.IsWorkspaceBranch)
                    {
                        // This outline is grown by 3 on each side and its radius by the same 3, so
                        // the two outlines stay parallel.
                        context.DrawRectangle(
                            null,
                            BrExPens.Branch.GetHomeGlyphBorderPen(),
                            new Rect(-3, -3, BranchDraw.Bounds.Width + 6, BranchDraw.Bounds.Height + 6),
                            CORNER_RADIUS + 3, CORNER_RADIUS + 3);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        const double CORNER_RADIUS = 8;
        const byte BACKGROUND_ALPHA = 0x38;
        const double HIDDEN_BRANCH_OPACITY = 0.3;

        readonly ColorProvider mColorProvider;
    }
}
