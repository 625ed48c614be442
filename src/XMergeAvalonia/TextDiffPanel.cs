/*
 * Shows two read-only editors side by side with a splitter, and paints their line differences.
 * SetTexts computes the differences and turns each one into a pair of regions with the same index,
 * one per side, plus matching line pairs for scroll sync. It then repaints both backgrounds.
 * GoToDifference marks one index as current on both renderers and scrolls each side to its start.
 * SetTexts must run before navigation has anything to go to.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Media;
using AvaloniaEdit;

using Codice.CM.Client.Differences;
using PlasticAvalonia.Common.Avalonia;

namespace XMergeAvalonia
{
    /// <summary>
    /// Two texts side by side with the lines that differ painted on both; it scrolls them
    /// together and goes from one difference to another.
    /// </summary>
    internal class TextDiffPanel : Grid
    {
        internal int DifferencesCount { get { return mDifferences.Count; } }
        internal int CurrentDifference { get { return mCurrent; } }
        internal TextEditor LeftEditor { get { return mLeftEditor; } }
        internal TextEditor RightEditor { get { return mRightEditor; } }

        internal TextDiffPanel()
        {
            // Both editors start empty and without a file name; SetTexts fills in the text and
            // highlighting later.
            mLeftEditor = DiffEditors.Create(string.Empty, null, true, mLeftRenderer);
            mRightEditor = DiffEditors.Create(string.Empty, null, true, mRightRenderer);
            mLeftTitle = DiffEditors.WithTitle(string.Empty, mLeftEditor);
            mRightTitle = DiffEditors.WithTitle(string.Empty, mRightEditor);

            // Two equal star columns with a 4-pixel splitter between them; the left title stays in
            // column 0 by default.
            ColumnDefinitions = new ColumnDefinitions("*,4,*");
            GridSplitter splitter = new GridSplitter();
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(mRightTitle, 2);
            Children.Add(mLeftTitle);
            Children.Add(splitter);
            Children.Add(mRightTitle);

            // The same list object is handed over here, and SetTexts only clears and refills it,
            // never replaces it.
            TextEditorScrollSync.Join(mMatchingLines, mLeftEditor, mRightEditor);
        }

        /// <summary>
        /// The file names pick the syntax highlighting of each side.
        /// </summary>
        internal void SetTexts(
            string leftText, string leftName, string leftFile,
            string rightText, string rightName, string rightFile,
            ComparisonMethod comparisonMethod)
        {
            // Renderers and navigation refer to differences by their position in this list.
            mDifferences = LineDifference.Calculate(
                TextLines.Split(leftText), TextLines.Split(rightText), comparisonMethod);
            // No difference is current after new texts; SetRegions below also resets each
            // renderer's current index to -1.
            mCurrent = -1;

            ((TextBlock)mLeftTitle.Children[0]).Text = leftName;
            ((TextBlock)mRightTitle.Children[0]).Text = rightName;
            mLeftEditor.Document.Text = leftText;
            mRightEditor.Document.Text = rightText;
            DiffEditors.SetSyntaxHighlighting(mLeftEditor, leftFile);
            DiffEditors.SetSyntaxHighlighting(mRightEditor, rightFile);

            List<DiffLinesRenderer.Region> left = new List<DiffLinesRenderer.Region>();
            List<DiffLinesRenderer.Region> right = new List<DiffLinesRenderer.Region>();
            // Each difference adds two pairs: its starts and its ends. For example, left 10 with
            // count 3 and right 12 with count 0 give (10,12) and (13,12).
            mMatchingLines.Clear();

            foreach (LineDifference difference in mDifferences)
            {
                mMatchingLines.Add(new int[] { difference.LeftStart, difference.RightStart });
                mMatchingLines.Add(new int[] {
                    difference.LeftStart + difference.LeftCount, difference.RightStart + difference.RightCount });
                // Both sides get the same brush, so a pair of regions shares one color.
                IBrush brush = GetBrush(difference.Type);
                // Left and right regions are added together, so index i names the same difference
                // on both sides.
                left.Add(new DiffLinesRenderer.Region(difference.LeftStart, difference.LeftCount, brush));
                right.Add(new DiffLinesRenderer.Region(difference.RightStart, difference.RightCount, brush));
            }

            mLeftRenderer.SetRegions(left);
            mRightRenderer.SetRegions(right);
            Redraw();
        }

        internal void GoToDifference(int index)
        {
            // An out-of-range index is ignored and leaves the current difference unchanged.
            if (index < 0 || index >= mDifferences.Count)
                return;

            mCurrent = index;
            mLeftRenderer.SetCurrentRegion(index);
            mRightRenderer.SetCurrentRegion(index);

            // Starts are zero-based; ScrollToLine converts and clamps them.
            DiffEditors.ScrollToLine(mLeftEditor, mDifferences[index].LeftStart);
            DiffEditors.ScrollToLine(mRightEditor, mDifferences[index].RightStart);
            Redraw();
        }

        void Redraw()
        {
            // Without invalidating the background layer, new regions or the current border would
            // not appear until something else redraws the view.
            mLeftEditor.TextArea.TextView.InvalidateLayer(mLeftRenderer.Layer);
            mRightEditor.TextArea.TextView.InvalidateLayer(mRightRenderer.Layer);
        }

        /// <summary>
        /// Any type other than Added or Deleted gets the changed brush.
        /// </summary>
        static IBrush GetBrush(LineDifference.DifferenceType type)
        {
            switch (type)
            {
                case LineDifference.DifferenceType.Added:
                    return DiffEditors.AddedBrush;
                case LineDifference.DifferenceType.Deleted:
                    return DiffEditors.DeletedBrush;
                default:
                    return DiffEditors.ChangedBrush;
            }
        }

        List<LineDifference> mDifferences = new List<LineDifference>();
        int mCurrent = -1;

        readonly List<int[]> mMatchingLines = new List<int[]>();

        readonly TextEditor mLeftEditor;
        readonly TextEditor mRightEditor;
        readonly DockPanel mLeftTitle;
        readonly DockPanel mRightTitle;
        readonly DiffLinesRenderer mLeftRenderer = new DiffLinesRenderer();
        readonly DiffLinesRenderer mRightRenderer = new DiffLinesRenderer();
    }
}
