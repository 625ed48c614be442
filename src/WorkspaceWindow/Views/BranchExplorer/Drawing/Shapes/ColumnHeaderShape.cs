/*
 * Draws a column's header band so that it stays at the top of the visible area of the enclosing
 * ScrollViewer, with the column caption centered in whatever part of the column is on screen.
 * CreateDefiningGeometry builds the 30-unit-high rectangle and the caption layout. Render reads
 * the current scroll position to place the band, then centers the text. OnScrollChanged repaints
 * so that both follow scrolling.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using AppUiFramework;
using AppUiFramework.Theme;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common.Threading;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    internal class ColumnHeaderShape : BrExShape
    {
        internal ColumnDrawInfo ColumnDraw
        {
            get { return this.VirtualShape.DrawInfo as ColumnDrawInfo; }
        }

        internal ColumnHeaderShape(VirtualShape virtualShape)
            : base(virtualShape)
        {
        }

        protected override Geometry CreateDefiningGeometry()
        {
            // Header height is fixed at 30, the same height Render uses for the band it paints,
            // while the width follows the column.
            this.mColumnRectangle = new Rect(0, 0, this.ColumnDraw.Bounds.Width, 30);

            this.mCaptionText = new TextLayout(
                this.ColumnDraw.Caption,
                new Typeface(ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Default)),
                ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Standard),
                ThemeBrushes.GetBrush(ThemeBrushes.Name.Foreground)
                );
            return new RectangleGeometry(this.mColumnRectangle);
        }


        public override void Render(DrawingContext context)
        {
            try
            {
                base.Render(context);

                var canvas = VisualTreeFinder.FindParent<VirtualCanvas>(this);

                var scrollViewer = VisualTreeFinder.FindParent<ScrollViewer>(this);

                // Without both ancestors there is no viewport to follow, so only the base
                // rendering is drawn.
                if (canvas == null || scrollViewer == null)
                    return;

                // Mapping the scroll viewer's origin into this shape's coordinates gives the Y of
                // the top of the visible area. Drawing the band there, rather than at the shape's
                // own top, keeps the header pinned while the content scrolls vertically.
                var visibleTransform = scrollViewer.TranslatePoint(new Point(0, 0), this);
                var headerBounds = new Rect(0, visibleTransform.Value.Y, ColumnDraw.Bounds.Width, 30);

                context.DrawRectangle(
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.DataGridHeader),
                    null,
                    headerBounds);

                DrawViewportCenteredText(context, canvas, headerBounds);
            }
            catch (Exception ex)
            {
                // Any failure during rendering is logged rather than thrown out of Render.
                ExceptionsHandler.LogException(ex);
            }
        }


        internal override void OnScrollChanged()
        {
            // Scrolling changes both the band's Y and the visible part of the column, so the shape
            // repaints.
            InvalidateVisual();
        }

        const double TextMarginX = 8.0;

        /// <summary>
        /// Centers the caption on the overlap between the column, inset by TextMarginX on each
        /// side, and the viewport, then clamps it inside the inset column. Example: with Bounds.X
        /// 100, Width 200, a viewport from 150 to 400 and a text width of 40, the column span is
        /// 108 to 292 and the overlap is 150 to 292. The target is (442 - 40) / 2 = 201, within the
        /// allowed 108 to 252, so the text is drawn at 101 inside the shape.
        /// </summary>
        private void DrawViewportCenteredText(DrawingContext context, VirtualCanvas canvas, Rect headerBounds)
        {
            // The layout is built by CreateDefiningGeometry, and until then there is nothing to
            // draw.
            if (this.mCaptionText == null)
                return;

            Rect viewportRect = canvas.GetVisibleRectStrict();

            double columnStartXInShape = ColumnDraw.Bounds.X + TextMarginX;
            double columnEndXInShape = columnStartXInShape + ColumnDraw.Bounds.Width - (TextMarginX * 2);
            double textWidth = mCaptionText.Width;

            double intersectionStart = Math.Max(columnStartXInShape, viewportRect.X);
            double intersectionEnd = Math.Min(columnEndXInShape, viewportRect.Right);
            double targetTextX = ((intersectionStart + intersectionEnd) - textWidth) / 2.0;

            // Taking the Max keeps the upper bound at or above the lower one when the text is
            // wider than the inset column. Math.Clamp therefore never gets an inverted range, and
            // such text starts at the left inset.
            double maxAllowedTextX = Math.Max(columnStartXInShape, columnEndXInShape - textWidth);
            targetTextX = Math.Clamp(targetTextX, columnStartXInShape, maxAllowedTextX);

            double shapeRelativeTextX = targetTextX - ColumnDraw.Bounds.X;

            // Centers the text vertically inside the 30-unit band.
            double y = headerBounds.Y + (headerBounds.Height - mCaptionText.Height) / 2;

            mCaptionText.Draw(
                context,
                new Point(shapeRelativeTextX, y)
            );
        }

        Rect mColumnRectangle;

        TextLayout mCaptionText;
    }
}
