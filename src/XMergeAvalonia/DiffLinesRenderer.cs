using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;
using AvaloniaEdit.Rendering;

using XDiffGui.Drawing;

namespace XMergeAvalonia
{
    /// <summary>
    /// Paints the background of the lines that differ in one editor. A region of no lines (the
    /// other side added them) is drawn as a line at its position; the current region gets a
    /// thicker border.
    /// </summary>
    internal class DiffLinesRenderer : IBackgroundRenderer
    {
        internal struct Region
        {
            internal int Start;
            internal int Count;
            internal IBrush Brush;

            internal Region(int start, int count, IBrush brush)
            {
                Start = start;
                Count = count;
                Brush = brush;
            }
        }

        public KnownLayer Layer { get { return KnownLayer.Background; } }

        internal void SetRegions(List<Region> regions)
        {
            mRegions = regions;
            mCurrent = -1;
        }

        internal void SetCurrentRegion(int index)
        {
            mCurrent = index;
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (textView.VisualLines.Count == 0)
                return;

            double width = textView.Bounds.Width;

            for (int i = 0; i < mRegions.Count; i++)
            {
                Region region = mRegions[i];
                double top = GetLineTop(textView, region.Start);
                double bottom = GetLineTop(textView, region.Start + region.Count);

                if (double.IsNaN(top) && double.IsNaN(bottom))
                    continue;

                if (double.IsNaN(top))
                    top = 0;
                if (double.IsNaN(bottom))
                    bottom = textView.Bounds.Height;

                Rect rect = new Rect(0, top, width, System.Math.Max(0, bottom - top));

                if (region.Count > 0)
                    drawingContext.FillRectangle(region.Brush, rect);

                Pen pen = new Pen(region.Brush,
                    i == mCurrent ?
                        AdornmentStyle.CURRENT_REGION_LINE_THICKNESS * 2 :
                        AdornmentStyle.LINE_THICKNESS);

                drawingContext.DrawLine(pen, rect.TopLeft, rect.TopRight);
                drawingContext.DrawLine(pen, rect.BottomLeft, rect.BottomRight);
            }
        }

        /// <summary>
        /// Top of a zero-based line in view coordinates; NaN when the line is outside the view.
        /// The line past the last one is the bottom of the last line.
        /// </summary>
        static double GetLineTop(TextView textView, int line)
        {
            foreach (VisualLine visualLine in textView.VisualLines)
            {
                int index = visualLine.FirstDocumentLine.LineNumber - 1;

                if (index == line)
                    return visualLine.VisualTop - textView.VerticalOffset;

                if (index == line - 1 && visualLine.LastDocumentLine.NextLine == null)
                    return visualLine.VisualTop + visualLine.Height - textView.VerticalOffset;
            }

            return double.NaN;
        }

        List<Region> mRegions = new List<Region>();
        int mCurrent = -1;
    }
}
