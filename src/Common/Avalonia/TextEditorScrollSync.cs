using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;

namespace PlasticAvalonia.Common.Avalonia
{
    /// <summary>
    /// Scrolling one of the editors scrolls the others to the matching lines. Each row of
    /// matchingLines holds, per editor, the zero-based line where a stretch of matching text
    /// starts; the rows go down the texts in order.
    /// </summary>
    internal static class TextEditorScrollSync
    {
        internal static void Join(IList<int[]> matchingLines, params TextEditor[] editors)
        {
            bool isSyncing = false;

            for (int i = 0; i < editors.Length; i++)
            {
                int source = i;
                editors[i].TextArea.TextView.ScrollOffsetChanged += (sender, e) =>
                {
                    if (isSyncing)
                        return;

                    isSyncing = true;
                    try
                    {
                        TextView view = editors[source].TextArea.TextView;
                        DocumentLine top = view.GetDocumentLineByVisualTop(view.VerticalOffset);
                        double inLine = view.VerticalOffset - view.GetVisualTopByDocumentLine(top.LineNumber);

                        for (int other = 0; other < editors.Length; other++)
                        {
                            // The editor's ScrollViewer (its template's) holds the content.
                            ScrollViewer scrollViewer = editors[other].TextArea.Parent as ScrollViewer;
                            if (other == source || scrollViewer == null)
                                continue;

                            int line = Math.Min(editors[other].Document.LineCount,
                                MatchLine(matchingLines, source, other, top.LineNumber - 1) + 1);
                            scrollViewer.Offset = new Vector(view.HorizontalOffset,
                                editors[other].TextArea.TextView.GetVisualTopByDocumentLine(line) + inLine);
                        }
                    }
                    finally
                    {
                        isSyncing = false;
                    }
                };
            }
        }

        /// <summary>
        /// A line inside a stretch keeps its distance from the stretch's start, up to the start of
        /// the next stretch.
        /// </summary>
        static int MatchLine(IList<int[]> matchingLines, int source, int other, int line)
        {
            int result = line;
            foreach (int[] row in matchingLines)
            {
                if (row[source] > line)
                    return Math.Min(result, row[other]);

                result = row[other] + line - row[source];
            }
            return result;
        }
    }
}
