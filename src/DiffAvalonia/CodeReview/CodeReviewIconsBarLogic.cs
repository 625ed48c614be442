using System;
using System.Collections.Generic;

using Codice.CM.Client.Differences.CodeReview;

namespace DiffAvalonia.CodeReview
{
    /// <summary>
    /// The icons of the review icons bar, the line whose thread is open, and what a click on a line
    /// means: open that line's first thread, or start a comment on a line with none.
    /// </summary>
    internal class CodeReviewIconsBarLogic
    {
        internal LineIndexedCodeReviewIcons Icons { get { return mIcons; } }
        internal int SelectedLine { get { return mSelectedLine; } }

        internal CodeReviewIconsBarLogic(ICodeReviewIconsBarListener listener, Action redraw)
        {
            mListener = listener;
            mRedraw = redraw;
        }

        internal void SetIcons(LineIndexedCodeReviewIcons icons)
        {
            mIcons = icons ?? new LineIndexedCodeReviewIcons();
            mRedraw();
        }

        internal void CleanIcons()
        {
            mIcons = new LineIndexedCodeReviewIcons();
            mSelectedLine = -1;
            mRedraw();
        }

        internal void SetCommentAsSelected(int line)
        {
            mSelectedLine = line;
            mRedraw();
        }

        // Opens the comment's thread as a click on its icon does.
        internal void SelectComment(int line, long commentId)
        {
            SetCommentAsSelected(line);

            if (mListener != null)
                mListener.OnCommentIconClicked(line, commentId);
        }

        internal void ChangeIconType(int line, CodeReviewIconType type)
        {
            List<CodeReviewIcon> icons = mIcons.GetIcons(line);

            if (icons.Count == 0)
                return;

            icons[0].Type = type;
            mRedraw();
        }

        internal void Click(int line)
        {
            if (line < 0 || mListener == null)
                return;

            SetCommentAsSelected(line);

            List<CodeReviewIcon> icons = mIcons.GetIcons(line);

            if (icons.Count == 0)
            {
                mListener.OnLineClicked(line);
                return;
            }

            mListener.OnCommentIconClicked(line, icons[0].CommentId);
        }

        LineIndexedCodeReviewIcons mIcons = new LineIndexedCodeReviewIcons();
        int mSelectedLine = -1;

        readonly ICodeReviewIconsBarListener mListener;
        readonly Action mRedraw;
    }
}
