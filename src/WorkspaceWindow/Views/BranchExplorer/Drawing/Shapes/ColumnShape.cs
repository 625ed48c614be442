/*
 * Paints the full-size background rectangle of a column, choosing between two theme brushes so
 * that neighbouring columns alternate in colour.
 */
using System;

using Avalonia;
using Avalonia.Media;
using AppUiFramework.Theme;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common.Threading;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    internal class ColumnShape : BrExShape
    {
        internal ColumnDrawInfo ColumnDraw
        {
            get { return this.VirtualShape.DrawInfo as ColumnDrawInfo; }
        }

        internal ColumnShape(VirtualShape virtualShape)
            : base(virtualShape)
        {
        }

        protected override Geometry CreateDefiningGeometry()
        {
            // The rectangle is in shape-local coordinates starting at 0,0, and Render reuses it,
            // so the geometry must be created before rendering.
            this.mColumnRectangle = new Rect(
                0,
                0,
                this.ColumnDraw.Bounds.Width,
                this.ColumnDraw.Bounds.Height);
            return new RectangleGeometry(this.mColumnRectangle);
        }

        public override void Render(DrawingContext context)
        {
            try
            {
                base.Render(context);

                // The parity of TotalColumns minus the tag picks the brush. With 5 columns, tag 0
                // gives 5 (odd, DataGridAlternatingRow) and tag 1 gives 4 (even,
                // ListViewAlternatingRow). The column whose tag is TotalColumns - 1 gives 1 and so
                // gets the first brush.
                int tag = (int)this.ColumnDraw.Tag;

                IBrush background = 
                                    (ColumnDraw.TotalColumns - tag) % 2 != 0
                                   ? ThemeBrushes.GetBrush(ThemeBrushes.Name.DataGridAlternatingRow)
                                   : ThemeBrushes.GetBrush(ThemeBrushes.Name.ListViewAlternatingRow);
                context.DrawRectangle(background, null, this.mColumnRectangle);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        Rect mColumnRectangle;
    }
}
