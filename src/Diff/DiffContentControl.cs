using Avalonia.Controls;
using AvaloniaEdit;

using DiffAvalonia.CodeReview;
using XMergeAvalonia;

namespace PlasticAvalonia.Diff
{
    /// <summary>
    /// The content of an item that exists on one side of a diff only (added or deleted), with
    /// the review comment icons beside it when the diff is shown for a code review.
    /// </summary>
    internal class DiffContentControl : DockPanel
    {
        internal CodeReviewIconsBar CodeReviewIconsBar { get { return mCodeReviewIconsBar; } }
        internal TextEditor Editor { get { return mEditor; } }

        internal DiffContentControl(CodeReviewIconsBar codeReviewIconsBar)
        {
            mCodeReviewIconsBar = codeReviewIconsBar;

            mEditor = DiffEditors.Create(string.Empty, null, true, new DiffLinesRenderer());
            mTitle = DiffEditors.WithTitle(string.Empty, mEditor);

            if (mCodeReviewIconsBar != null)
            {
                mCodeReviewIconsBar.Follow(mEditor);
                DockPanel.SetDock(mCodeReviewIconsBar, Dock.Right);
                Children.Add(mCodeReviewIconsBar);
                mCodeReviewIconsBar.Follow(mEditor);
            }

            Children.Add(mTitle);
        }

        internal void SetText(string text, string title, string file)
        {
            ((TextBlock)mTitle.Children[0]).Text = title;
            mEditor.Document.Text = text;
            DiffEditors.SetSyntaxHighlighting(mEditor, file);
        }

        internal void GoToLine(int line)
        {
            DiffEditors.ScrollToLine(mEditor, line);
        }

        readonly TextEditor mEditor;
        readonly DockPanel mTitle;
        readonly CodeReviewIconsBar mCodeReviewIconsBar;
    }
}
