/*
 * Draws a narrow column of rounded review markers that line up with a text editor's lines, and
 * turns a click in the column into a line number for the bar's logic object. The bar keeps only
 * geometry: the line height and vertical offset that SetScroll stores, either called directly or
 * from the editor events hooked by Follow, plus the editor whose on-screen top is where line zero
 * starts. The icons, the selected line and what a click means live in CodeReviewIconsBarLogic,
 * which calls back into InvalidateVisual whenever they change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using Codice.CM.Client.Differences.CodeReview;

namespace DiffAvalonia.CodeReview
{
    /// <summary>
    /// Narrow column beside a text view with one icon per line that starts a review thread. The
    /// text view it sits beside sets the line height and the vertical offset as it scrolls.
    /// </summary>
    internal class CodeReviewIconsBar : Control
    {
        internal CodeReviewIconsBarLogic Logic { get { return mLogic; } }

        internal CodeReviewIconsBar(ICodeReviewIconsBarListener listener)
        {
            // The logic gets InvalidateVisual as its redraw callback, so any change to its icons
            // or selection repaints this control.
            mLogic = new CodeReviewIconsBarLogic(listener, InvalidateVisual);
            Width = BAR_WIDTH;
            Cursor = new Cursor(StandardCursorType.Hand);
        }

        /// <summary>
        /// Keeps the icons beside the lines of the given editor as it scrolls.
        /// </summary>
        internal void Follow(TextEditor editor)
        {
            mEditor = editor;
            TextView textView = editor.TextArea.TextView;
            // Both events are hooked because scrolling moves the offset, while a relayout of the
            // visual lines can change the line height.
            textView.ScrollOffsetChanged += (sender, e) =>
                SetScroll(textView.DefaultLineHeight, textView.VerticalOffset);
            textView.VisualLinesChanged += (sender, e) =>
                SetScroll(textView.DefaultLineHeight, textView.VerticalOffset);
        }

        internal void SetScroll(double lineHeight, double verticalOffset)
        {
            mLineHeight = lineHeight;
            mVerticalOffset = verticalOffset;
            InvalidateVisual();
        }

        public override void Render(DrawingContext context)
        {
            // Filling the whole bounds, even with a transparent brush, lets clicks on the empty
            // parts of the column reach OnPointerPressed.
            context.FillRectangle(Brushes.Transparent, new Rect(Bounds.Size));

            // A line height of zero means no scroll data has arrived yet, and the line-to-pixel
            // arithmetic would be meaningless.
            if (mLineHeight <= 0)
                return;

            foreach (int line in mLogic.Icons.Lines)
            {
                double top = GetEditorTop() + line * mLineHeight - mVerticalOffset;

                // Lines that lie wholly above or below the visible column are skipped.
                if (top + mLineHeight < 0 || top > Bounds.Height)
                    continue;

                Rect iconRect = new Rect(2, top + 1, BAR_WIDTH - 4, mLineHeight - 2);
                // Only a line's first icon sets its colour, and the selected line gets a black
                // outline.
                context.DrawRectangle(
                    GetBrush(mLogic.Icons.GetIcons(line)[0].Type),
                    line == mLogic.SelectedLine ? mSelectedPen : null,
                    iconRect, 3, 3);
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            if (mLineHeight <= 0)
                return;

            e.Handled = true;
            double y = e.GetPosition(this).Y - GetEditorTop() + mVerticalOffset;

            // A click above the editor's top, beside its title, selects nothing, although the
            // event is already marked handled.
            if (y < 0)
                return;

            mLogic.Click((int)(y / mLineHeight));
        }

        // The bar may start above the editor (beside its title).
        double GetEditorTop()
        {
            // Until Follow has run there is no editor, so lines are measured from the bar's own
            // top.
            if (mEditor == null)
                return 0;

            Point? origin = mEditor.TranslatePoint(new Point(0, 0), this);
            return origin.HasValue ? origin.Value.Y : 0;
        }

        static IBrush GetBrush(CodeReviewIconType type)
        {
            switch (type)
            {
                case CodeReviewIconType.Question:
                    return Brushes.Orange;
                case CodeReviewIconType.Change:
                    return Brushes.IndianRed;
                default:
                    return Brushes.SteelBlue;
            }
        }

        /// <summary>
        /// Set only by SetScroll and 0 until its first call, which turns off both drawing and
        /// clicks.
        /// </summary>
        double mLineHeight;
        double mVerticalOffset;
        TextEditor mEditor;

        readonly CodeReviewIconsBarLogic mLogic;
        readonly IPen mSelectedPen = new Pen(Brushes.Black, 1.5);

        const double BAR_WIDTH = 16;
    }
}
