// Stand-in for the GUI library's logic of one line comment's view: a new comment being written, a
// comment shown, edited or answered, and the buttons each state offers.
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments
{
    public class CommentViewOperations
    {
        public interface ICommentView
        {
            bool IsTextViewEditable();
            string GetText();
            CodeReviewCommentType GetCommentType();
            void SetTextViewEditable();
            void SetTextViewReadOnly();
            void SetText(string text);
            void UpdateButtons(
                bool isEditButtonVisible,
                bool isDeleteButtonVisible,
                bool isDiscardButtonVisible,
                string deleteCancelButtonText,
                string replySaveButtonText);
            void SetReplySaveButtonText(string text);
            void ShowCommentType(CodeReviewCommentType type);
            void HideCommentType();
            void ShowHeaderLabels();
            void HideHeaderLabels();
            void SetOwner(string owner);
            void DisableCommentButtons();
            void EnableCommentButtons();
        }

        public interface ICommentsView
        {
            void EnsureVisible(long commentId);
            void FocusTextView(long commentId);
            void BeforeChangeToEditionMode(out bool cancel);
            void UpdateCommentsButtonsStatus(bool enabled);
        }

        public long CommentId { get { return mComment.Comment.Id; } }

        // A comment with no id yet is the new one being written on the selected line.
        public CommentViewOperations(
            ICommentsView commentsView,
            ICommentView view,
            IReviewCommentOperations operations,
            ChangeCommentTypePanelLogic.IChangeCodeReviewIconType changeIconType,
            GuiMessage.IGuiMessage guiMessage,
            IProgressControls progressControls,
            CodeReviewCommentIndented comment,
            bool bHasReply,
            bool bHasDiscardedReply,
            SEID currentSEID,
            string server)
        {
            mCommentsView = commentsView;
            mView = view;
            mOperations = operations;
            mGuiMessage = guiMessage;
            mProgressControls = progressControls;
            mComment = comment;
            mbHasReply = bHasReply;
            mbHasDiscardedReply = bHasDiscardedReply;
            mCurrentSEID = currentSEID;

            mMode = comment.Comment.Id <= 0 ? Mode.New : Mode.Shown;
            ShowMode();
        }

        public static string[] GetReplyButtonTextsForNewComment()
        {
            return new string[]
            {
                GetNewCommentButtonText(CodeReviewCommentType.Comment),
                GetNewCommentButtonText(CodeReviewCommentType.Question),
                GetNewCommentButtonText(CodeReviewCommentType.ChangeRequest)
            };
        }

        public void CommentTypeChanged(CodeReviewCommentType type)
        {
            if (mMode == Mode.New)
                mView.SetReplySaveButtonText(GetNewCommentButtonText(type));
        }

        public void SetTextDirty()
        {
            if (mMode != Mode.Shown)
                mbIsTextDirty = true;
        }

        // Asks before a written text is lost; cancel when the user keeps it.
        public void HandleUnsavedComment(out bool cancel)
        {
            cancel = false;

            if (mMode == Mode.Shown || !mbIsTextDirty || string.IsNullOrEmpty(mView.GetText()))
                return;

            GuiMessage.GuiMessageResponseButton answer = mGuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UnsavedCommentTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.UnsavedCommentMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiscardChangesButton),
                null,
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton),
                GuiMessage.GuiMessageType.Question);

            if (answer != GuiMessage.GuiMessageResponseButton.Positive)
            {
                cancel = true;
                mCommentsView.EnsureVisible(CommentId);
                return;
            }

            CancelEdition();
        }

        public void EditButtonClick()
        {
            ChangeToEditionMode(Mode.Editing, mComment.Comment.Comment);
        }

        public void ReplyButtonClick()
        {
            if (mMode == Mode.Shown)
            {
                ChangeToEditionMode(Mode.Replying, string.Empty);
                return;
            }

            string text = mView.GetText();

            if (string.IsNullOrWhiteSpace(text))
                return;

            switch (mMode)
            {
                case Mode.New:
                    mOperations.AddComment(text, mView.GetCommentType(), mProgressControls);
                    break;
                case Mode.Editing:
                    mOperations.EditComment(
                        mComment.Comment, text, mView.GetCommentType(), mProgressControls);
                    break;
                case Mode.Replying:
                    mOperations.ReplyComment(
                        mComment.Comment, text, CodeReviewCommentType.Comment, mProgressControls);
                    break;
            }

            mbIsTextDirty = false;
        }

        public void DeleteButtonClick()
        {
            if (mMode == Mode.Shown)
            {
                mOperations.DeleteComment(mComment.Comment, mProgressControls);
                return;
            }

            CancelEdition();
        }

        public void DiscardButtonClick()
        {
            mOperations.DiscardComment(mComment.Comment, mProgressControls);
        }

        void ChangeToEditionMode(Mode mode, string text)
        {
            bool cancel;
            mCommentsView.BeforeChangeToEditionMode(out cancel);

            if (cancel)
                return;

            mMode = mode;
            ShowMode();
            mView.SetText(text);
            mbIsTextDirty = false;

            mCommentsView.UpdateCommentsButtonsStatus(false);
            mCommentsView.FocusTextView(CommentId);
        }

        void CancelEdition()
        {
            mbIsTextDirty = false;

            if (mMode == Mode.New)
            {
                mOperations.CancelNewComment();
                return;
            }

            mMode = Mode.Shown;
            ShowMode();
            mView.SetText(mComment.Comment.Comment);
            mCommentsView.UpdateCommentsButtonsStatus(true);
        }

        void ShowMode()
        {
            bool isOwn = mCurrentSEID != null && mCurrentSEID.Equals(mComment.Comment.Owner);

            if (mMode == Mode.Shown)
            {
                mView.SetTextViewReadOnly();
                mView.HideCommentType();
                mView.ShowHeaderLabels();
                mView.SetOwner(mComment.Comment.Owner == null ? string.Empty : mComment.Comment.Owner.Data);
                mView.UpdateButtons(
                    isOwn,
                    isOwn && !mbHasReply,
                    IsDiscardable(),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Reply));
                return;
            }

            mView.SetTextViewEditable();

            if (mMode == Mode.Replying)
                mView.HideCommentType();
            else
                mView.ShowCommentType(mComment.Comment.Type);

            if (mMode == Mode.New)
                mView.HideHeaderLabels();
            else
                mView.ShowHeaderLabels();

            mView.UpdateButtons(
                false,
                true,
                false,
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton),
                mMode == Mode.New ?
                    GetNewCommentButtonText(mComment.Comment.Type) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton));
        }

        // A question or change request still open can be set aside.
        bool IsDiscardable()
        {
            if (mComment.Comment.Type == CodeReviewCommentType.Comment)
                return false;

            return mComment.Indent == 0 && !mComment.Comment.IsDiscarded && !mbHasDiscardedReply &&
                mComment.Comment.AppliedInChangesetId == -1;
        }

        static string GetNewCommentButtonText(CodeReviewCommentType type)
        {
            switch (type)
            {
                case CodeReviewCommentType.Question:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.AskQuestionTooltip);
                case CodeReviewCommentType.ChangeRequest:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.RequestChangeTooltip);
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.AddCommentTooltip);
            }
        }

        enum Mode
        {
            New,
            Shown,
            Editing,
            Replying
        }

        Mode mMode;
        bool mbIsTextDirty;

        readonly ICommentsView mCommentsView;
        readonly ICommentView mView;
        readonly IReviewCommentOperations mOperations;
        readonly GuiMessage.IGuiMessage mGuiMessage;
        readonly IProgressControls mProgressControls;
        readonly CodeReviewCommentIndented mComment;
        readonly bool mbHasReply;
        readonly bool mbHasDiscardedReply;
        readonly SEID mCurrentSEID;
    }
}
