/*
 * Scrolls the diff viewer to a line of a review entry, landing a few lines above that line.
 * Entries with no left revision or no right revision spec go to the single content view. File
 * entries go to the left or right side of the diff control.
 */
using Codice.CM.Common;

using PlasticAvalonia.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    internal static class ScrollCodeReviewWindowDiffViewer
    {
        internal enum EntryType
        {
            Left = 0,
            Right = 1,
        }

        internal static void ToEntryLine(
            DiffViewer viewer,
            DiffViewEntry entry,
            int line,
            EntryType contributor)
        {
            if (entry == null || line < 0)
                return;

            int lineToSync = GetSyncLine(line);

            if (entry.Left.Revision == null || entry.Right.RevSpec == null)
            {
                if (viewer.ContentControl != null)
                {
                    viewer.ContentControl.GoToLine(lineToSync);
                }

                return;
            }

            // Only file revisions scroll in the diff control; every other type stops here.
            if (entry.Left.Revision.Type != EnumRevisionType.FS_FILE)
                return;

            if (viewer.DiffControl == null)
                return;

            if (contributor == EntryType.Left)
            {
                viewer.DiffControl.GoToLineOnLeftTextView(lineToSync);
            }

            if (contributor == EntryType.Right)
            {
                viewer.DiffControl.GoToLineOnRightTextView(lineToSync);
            }
        }

        static int GetSyncLine(int line)
        {
            if (line >= 5)
                return line - 5;
            return 0;
        }
    }
}
