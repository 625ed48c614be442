using Avalonia.Controls;

using DiffAvalonia.CodeReview;
using XMergeAvalonia;

namespace PlasticAvalonia.Diff
{
    /// <summary>
    /// The two contents of a diff side by side, with the review comment icons beside the right
    /// one when the diff is shown for a code review.
    /// </summary>
    internal class DiffControl : TextDiffPanel
    {
        internal CodeReviewIconsBar CodeReviewIconsBar { get { return mCodeReviewIconsBar; } }

        internal DiffControl(CodeReviewIconsBar codeReviewIconsBar)
        {
            mCodeReviewIconsBar = codeReviewIconsBar;

            if (mCodeReviewIconsBar == null)
                return;

            mCodeReviewIconsBar.Follow(RightEditor);
            ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            Grid.SetColumn(mCodeReviewIconsBar, 3);
            Children.Add(mCodeReviewIconsBar);
            mCodeReviewIconsBar.Follow(RightEditor);
        }

        internal void GoToLineOnLeftTextView(int line)
        {
            DiffEditors.ScrollToLine(LeftEditor, line);
        }

        internal void GoToLineOnRightTextView(int line)
        {
            DiffEditors.ScrollToLine(RightEditor, line);
        }

        readonly CodeReviewIconsBar mCodeReviewIconsBar;
    }
}
