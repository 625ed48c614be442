// Stand-in for the GUI library's reading of where a review comment is: its location spec holds
// the zero-based line as text.
using System.Globalization;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public static class CodeReviewCommentLocationSpec
    {
        // -1 for a comment on no line
        public static int GetLine(CodeReviewCommentInfo comment)
        {
            int line;
            if (comment == null || !int.TryParse(
                    comment.LocationSpec, NumberStyles.Integer, CultureInfo.InvariantCulture, out line))
                return -1;

            return line;
        }

        public static string FromLine(int line)
        {
            return line.ToString(CultureInfo.InvariantCulture);
        }
    }
}
