// Stand-in for the client library's review icons beside a diff: per line, the kind and id of the
// comments that start a thread there.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.CM.Client.Differences.CodeReview
{
    public enum CodeReviewIconType
    {
        Comment,
        Question,
        Change
    }

    public class CodeReviewIcon
    {
        public int Line { get; private set; }
        public long CommentId { get; private set; }
        public CodeReviewIconType Type { get; set; }

        public CodeReviewIcon(int line, long commentId, CodeReviewIconType type)
        {
            Line = line;
            CommentId = commentId;
            Type = type;
        }
    }

    public class LineIndexedCodeReviewIcons
    {
        public IEnumerable<int> Lines { get { return mIcons.Keys; } }

        public List<CodeReviewIcon> GetIcons(int line)
        {
            List<CodeReviewIcon> result;
            return mIcons.TryGetValue(line, out result) ? result : new List<CodeReviewIcon>();
        }

        public void Add(CodeReviewIcon icon)
        {
            if (!mIcons.ContainsKey(icon.Line))
                mIcons[icon.Line] = new List<CodeReviewIcon>();

            mIcons[icon.Line].Add(icon);
        }

        // One icon per thread: the comments that reply to no other comment of the list.
        public static LineIndexedCodeReviewIcons Build(IList<CodeReviewCommentInfo> comments)
        {
            LineIndexedCodeReviewIcons result = new LineIndexedCodeReviewIcons();

            foreach (CodeReviewCommentInfo comment in comments)
            {
                if (comments.Any(c => c.Id == comment.ParentId))
                    continue;

                int line = PlasticGui.WorkspaceWindow.MergeRequest.CodeReviewCommentLocationSpec.GetLine(comment);

                if (line < 0)
                    continue;

                result.Add(new CodeReviewIcon(line, comment.Id, GetIconType(comment.Type)));
            }

            return result;
        }

        public static CodeReviewIconType GetIconType(CodeReviewCommentType type)
        {
            switch (type)
            {
                case CodeReviewCommentType.Question:
                    return CodeReviewIconType.Question;
                case CodeReviewCommentType.ChangeRequest:
                    return CodeReviewIconType.Change;
                default:
                    return CodeReviewIconType.Comment;
            }
        }

        readonly Dictionary<int, List<CodeReviewIcon>> mIcons = new Dictionary<int, List<CodeReviewIcon>>();
    }
}
