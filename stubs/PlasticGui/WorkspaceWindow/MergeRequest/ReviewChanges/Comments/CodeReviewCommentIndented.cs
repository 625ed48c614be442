// Stand-in for the GUI library's line comment as the comments column lists it: the comment and how
// deep it sits in its thread (0 for the first comment, 1 for a reply to it, ...).
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments
{
    public class CodeReviewCommentIndented
    {
        public CodeReviewCommentInfo Comment { get; private set; }
        public int Indent { get; private set; }

        public CodeReviewCommentIndented(CodeReviewCommentInfo comment, int indent)
        {
            Comment = comment;
            Indent = indent;
        }

        // The threads of the given comments, oldest first, each reply right after its parent.
        public static List<CodeReviewCommentIndented> BuildThreads(IEnumerable<CodeReviewCommentInfo> comments)
        {
            List<CodeReviewCommentInfo> all = comments.OrderBy(c => c.UtcTimeStamp).ToList();
            List<CodeReviewCommentIndented> result = new List<CodeReviewCommentIndented>();

            foreach (CodeReviewCommentInfo root in all.Where(c => !all.Any(p => p.Id == c.ParentId)))
                Add(root, 0, all, result);

            return result;
        }

        static void Add(
            CodeReviewCommentInfo comment,
            int indent,
            List<CodeReviewCommentInfo> all,
            List<CodeReviewCommentIndented> result)
        {
            result.Add(new CodeReviewCommentIndented(comment, indent));

            foreach (CodeReviewCommentInfo reply in all.Where(c => c.ParentId == comment.Id))
                Add(reply, indent + 1, all, result);
        }
    }
}
