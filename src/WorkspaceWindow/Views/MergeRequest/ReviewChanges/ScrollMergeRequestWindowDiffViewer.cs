using Codice.CM.Common;

using PlasticAvalonia.Diff;
using PlasticGui.WorkspaceWindow.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    internal static class ScrollMergeRequestWindowDiffViewer
    {
        internal enum EntryType
        {
            Left,
            Right
        };

        internal static void ToEntryLine(
            DiffViewer viewer,
            DiffViewEntry entry,
            int line,
            EntryType contributor)
        {
            // A null entry or a negative line is ignored.
            if (entry == null || line < 0)
                return;

            int syncLine = GetSyncLine(line);

            // With one side missing there is no two-pane diff, so the single content view is
            // scrolled. If that view is absent, the ?. makes this a no-op.
            if (entry.Left.Revision == null || entry.Right.RevSpec == null)
            {
                viewer.ContentControl?.GoToLine(syncLine);
                return;
            }

            // Only text revisions scroll a pane, and only when a diff control exists.
            if (entry.Left.Revision.Type == EnumRevisionType.Text && viewer.DiffControl != null)
            {
                if (contributor == EntryType.Left)
                    viewer.DiffControl.GoToLineOnLeftTextView(syncLine);

                if (contributor == EntryType.Right)
                    viewer.DiffControl.GoToLineOnRightTextView(syncLine);
            }
        }

        static int GetSyncLine(int line)
        {
            // Subtracts LINE_OFFSET, and any line below it maps to 0.
            return line < LINE_OFFSET ? 0 : line - LINE_OFFSET;
        }

        const int LINE_OFFSET = 5;
    }
}
