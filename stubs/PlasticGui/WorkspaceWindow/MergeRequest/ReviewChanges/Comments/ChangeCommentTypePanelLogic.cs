// Stand-in for the GUI library's logic of a line comment's kind selector: the kind chosen, told to
// the comment and shown by the line's icon.
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments
{
    public class ChangeCommentTypePanelLogic
    {
        public interface IChangeCodeReviewIconType
        {
            void Change(int line, CodeReviewIconType type);
        }

        public interface ICommentTypeSelector
        {
            void CommentTypeChanged(CodeReviewCommentType type);
        }

        public ChangeCommentTypePanelLogic(
            IChangeCodeReviewIconType changeIconType,
            ICommentTypeSelector commentTypeSelector)
        {
            mChangeIconType = changeIconType;
            mCommentTypeSelector = commentTypeSelector;
        }

        public void SetData(CodeReviewCommentInfo comment)
        {
            mComment = comment;
            mCommentType = comment.Type;
        }

        public void SetCommentType(CodeReviewCommentType type)
        {
            mCommentType = type;
        }

        public CodeReviewCommentType GetCommentType()
        {
            return mCommentType;
        }

        // The user picked a kind: a new one goes to the comment and to its line's icon.
        public void CommentTypeSelected(CodeReviewCommentType type)
        {
            if (type == mCommentType)
                return;

            mCommentType = type;
            mCommentTypeSelector.CommentTypeChanged(type);

            int line = CodeReviewCommentLocationSpec.GetLine(mComment);

            if (line < 0 || mChangeIconType == null)
                return;

            mChangeIconType.Change(line, LineIndexedCodeReviewIcons.GetIconType(type));
        }

        CodeReviewCommentInfo mComment;
        CodeReviewCommentType mCommentType;

        readonly IChangeCodeReviewIconType mChangeIconType;
        readonly ICommentTypeSelector mCommentTypeSelector;
    }
}
