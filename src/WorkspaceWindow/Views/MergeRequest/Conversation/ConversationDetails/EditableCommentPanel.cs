/*
 * Shows a comment's text as a selectable, wrapping text block and swaps it in place for an
 * EditCommentPanel when editing starts, keeping a single child at a time. The editor is created
 * once and reused; each entry reloads it with the displayed text. Save writes the editor's text
 * into the comment and passes the comment info and the editor's progress controls to the
 * operations' Edit; Cancel restores the text block.
 */
using Avalonia.Controls;
using Avalonia.Media;

using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

using RichTextBoxControls = AppUiFramework.Controls.RichTextBox;
using TextBlocksControlBuilder = AppUiFramework.ControlBuilder.TextBlocks;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    internal class EditableCommentPanel : Panel
    {
        internal EditableCommentPanel(
            ConversationComment comment,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            RichTextBoxControls.UsersCompletionPopup.IDataProvider usersProvider)
        {
            mComment = comment;
            mConversationDetailsPanelOperations = conversationDetailsPanelOperations;
            mUsersProvider = usersProvider;
            BuildComponents(comment);
        }

        /// <summary>
        /// Called through the actions button's callback; the editor is created on first use and
        /// then reused.
        /// </summary>
        internal void EnterEditMode()
        {
            if (mEditCommentPanel == null)
                mEditCommentPanel = new EditCommentPanel(SaveComment, CancelEdit, mUsersProvider);

            // Reloading the text also resets the editor's baseline, so Save starts disabled until
            // the text changes.
            mEditCommentPanel.Text = mCommentTextBlock.Text;
            ReplaceContent(mEditCommentPanel);
            mEditCommentPanel.FocusTextBox();
        }

        internal void CancelEdit()
        {
            // The editor keeps whatever was typed, but the next EnterEditMode overwrites it with
            // the displayed text.
            ReplaceContent(mCommentTextBlock);
        }

        public void Dispose()
        {
            mEditCommentPanel?.Dispose();
        }

        /// <summary>
        /// The new text goes into the comment before Edit is called with its info; this method
        /// neither leaves edit mode nor refreshes the text block.
        /// </summary>
        void SaveComment()
        {
            mComment.SetText(mEditCommentPanel.Text);
            mConversationDetailsPanelOperations.Edit(mComment.Info, mEditCommentPanel.ProgressControls);
        }

        void BuildComponents(ConversationComment comment)
        {
            mCommentTextBlock = TextBlocksControlBuilder.CreateSelectableTextBlock(comment.GetText());
            mCommentTextBlock.TextWrapping = TextWrapping.Wrap;

            Children.Add(mCommentTextBlock);
        }

        /// <summary>
        /// Clearing first keeps exactly one child, either the text block or the editor.
        /// </summary>
        void ReplaceContent(Control content)
        {
            Children.Clear();
            Children.Add(content);
        }

        TextBlock mCommentTextBlock;
        EditCommentPanel mEditCommentPanel;

        readonly ConversationComment mComment;
        readonly IConversationDetailsPanelOperations mConversationDetailsPanelOperations;
        readonly RichTextBoxControls.UsersCompletionPopup.IDataProvider mUsersProvider;
    }
}
