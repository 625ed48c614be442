/*
 * Holds one pending scroll target and one pending highlight target for a DiffViewer. Callers
 * record them with SetScrollTarget and SetHighlightTarget, and ApplyScrollAndHighlightTargets
 * carries them out; it is also reached through IRunAfterSetDifferencesInfo.Run. Setting a target
 * again before it is applied overwrites the earlier one. Each target is cleared once applied, so a
 * later run does nothing until a new target is set.
 */
using AvaloniaEdit;
using AvaloniaEdit.Document;

using Codice.CM.Common;
using XDiffGui;

using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Keeps where the diff viewer must scroll to, and what it must highlight, once it shows an
    /// entry's content; both are applied once and forgotten.
    /// </summary>
    internal class ScrollAndHighlightInDiffViewer : IRunAfterSetDifferencesInfo
    {
        internal ScrollAndHighlightInDiffViewer(DiffViewer diffViewer)
        {
            mDiffViewer = diffViewer;
        }

        /// <summary>
        /// Only stored; nothing moves until the targets are applied.
        /// </summary>
        internal void SetScrollTarget(
            DiffViewEntry entry,
            int line,
            ScrollMergeRequestWindowDiffViewer.EntryType entryType)
        {
            mScrollEntry = entry;
            mScrollLine = line;
            mScrollEntryType = entryType;
        }

        internal void SetHighlightTarget(
            DiffViewEntry entry,
            int line,
            int startColumn,
            int endColumn,
            ScrollMergeRequestWindowDiffViewer.EntryType entryType)
        {
            mHighlightEntry = entry;
            mHighlightLine = line;
            mHighlightStartColumn = startColumn;
            mHighlightEndColumn = endColumn;
            mHighlightEntryType = entryType;
        }

        /// <summary>
        /// Scrolling comes before highlighting. The highlight target is cleared even when no editor
        /// is found or its line is out of range.
        /// </summary>
        internal void ApplyScrollAndHighlightTargets()
        {
            if (mScrollEntry != null)
            {
                ScrollMergeRequestWindowDiffViewer.ToEntryLine(
                    mDiffViewer, mScrollEntry, mScrollLine, mScrollEntryType);
                mScrollEntry = null;
            }

            if (mHighlightEntry == null)
                return;

            Highlight(GetEditor(mHighlightEntry, mHighlightEntryType),
                mHighlightLine, mHighlightStartColumn, mHighlightEndColumn);
            mHighlightEntry = null;
        }

        void IRunAfterSetDifferencesInfo.Run()
        {
            ApplyScrollAndHighlightTargets();
        }

        /// <summary>
        /// A single-contributor entry has one content editor; otherwise the entry type picks the
        /// diff control's left or right editor. Returns null when the needed control is absent,
        /// which makes Highlight do nothing.
        /// </summary>
        TextEditor GetEditor(DiffViewEntry entry, ScrollMergeRequestWindowDiffViewer.EntryType entryType)
        {
            if (entry.IsSingleContributor())
                return mDiffViewer.ContentControl?.Editor;

            if (mDiffViewer.DiffControl == null)
                return null;

            return entryType == ScrollMergeRequestWindowDiffViewer.EntryType.Left ?
                mDiffViewer.DiffControl.LeftEditor : mDiffViewer.DiffControl.RightEditor;
        }

        // line is zero-based; the columns, within it, clipped to its length.
        static void Highlight(TextEditor editor, int line, int startColumn, int endColumn)
        {
            // Lines outside the document are ignored.
            if (editor == null || line < 0 || line >= editor.Document.LineCount)
                return;

            DocumentLine documentLine = editor.Document.GetLineByNumber(line + 1);
            // Example: on a 10-character line, columns 4 to 20 become start 4 and end 10, columns
            // -2 to 3 become start 0 and end 3, and columns 8 to 3 give start 8 and end 8, an
            // empty selection.
            int start = System.Math.Min(System.Math.Max(startColumn, 0), documentLine.Length);
            int end = System.Math.Min(System.Math.Max(endColumn, start), documentLine.Length);

            editor.Select(documentLine.Offset + start, end - start);
        }

        DiffViewEntry mScrollEntry;
        int mScrollLine;
        ScrollMergeRequestWindowDiffViewer.EntryType mScrollEntryType;

        DiffViewEntry mHighlightEntry;
        int mHighlightLine;
        int mHighlightStartColumn;
        int mHighlightEndColumn;
        ScrollMergeRequestWindowDiffViewer.EntryType mHighlightEntryType;

        readonly DiffViewer mDiffViewer;
    }
}
