/*
 * Shows a comment's text read-only and lets it be swapped in place for an editor. EnterEditMode
 * lazily creates one EditCommentPanel, loads the displayed text into it and shows it instead of
 * the text block, while CancelEdit swaps the text block back. Saving writes the edited text into
 * the comment and passes the comment's info to the edit operation together with the editor's
 * progress controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;

using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;
using AppUiFramework.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    internal class EditableCommentPanel : Panel
    {
        internal EditableCommentPanel(
            ConversationComment comment,
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            mComment = comment;
            mConversationCommentOperations = conversationCommentOperations;
            mUsersProvider = usersProvider;

            BuildComponents(comment);
        }

        /// <summary>
        /// The editor is reused across edits, and reloading Text each time discards earlier unsaved
        /// changes and resets Save to disabled.
        /// </summary>
        internal void EnterEditMode()
        {
            if (mEditCommentPanel == null)
            {
                mEditCommentPanel = new EditCommentPanel(
                    SaveComment, CancelEdit, mUsersProvider);
            }

            mEditCommentPanel.Text = mCommentTextBlock.Text;

            ReplaceContent(mEditCommentPanel);

            mEditCommentPanel.FocusTextBox();
        }

        internal void CancelEdit()
        {
            ReplaceContent(mCommentTextBlock);
        }

        public void Dispose()
        {
            mEditCommentPanel?.Dispose();
        }

        /// <summary>
        /// Leaves the editor on screen, because it does not swap the text block back itself.
        /// </summary>
        void SaveComment()
        {
            mComment.SetText(mEditCommentPanel.Text);

            mConversationCommentOperations.Edit(
                mComment.Info, mEditCommentPanel.ProgressControls);
        }

        void BuildComponents(ConversationComment comment)
        {
            mCommentTextBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlock(
                comment.GetText());

            mCommentTextBlock.TextWrapping = TextWrapping.Wrap;

            Children.Add(mCommentTextBlock);
        }

        /// <summary>
        /// The panel holds exactly one child at a time, either the text block or the editor.
        /// </summary>
        void ReplaceContent(Control content)
        {
            Children.Clear();
            Children.Add(content);
        }

        TextBlock mCommentTextBlock;

        EditCommentPanel mEditCommentPanel;

        readonly ConversationComment mComment;
        readonly IConversationCommentOperations mConversationCommentOperations;
        readonly IDataProvider mUsersProvider;
    }
}
