// Stand-in for the GUI library's comment formatting for tooltips: trimmed, line ends unified.
namespace PlasticGui
{
    public static class CommentFormatter
    {
        public static string GetFormattedComment(string comment)
        {
            if (string.IsNullOrWhiteSpace(comment))
                return string.Empty;

            return comment.Replace("\r\n", "\n").Trim();
        }
    }
}
