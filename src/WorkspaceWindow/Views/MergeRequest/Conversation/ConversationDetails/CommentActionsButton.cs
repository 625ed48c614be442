/*
 * Shows a comment's actions as a small flat drop-down button whose context menu holds an Edit item
 * and, only for comments that can be deleted, a Delete item. Edit runs the callback handed in by
 * the owner, while Delete passes the comment's info to the conversation panel operations. Click
 * handlers are attached through an event exception catcher when the menu is built and are detached
 * in Dispose, which the owner has to call.
 */
using Avalonia.Controls;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

using Avalonia.Interactivity;

using System.Collections.Generic;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using Panel = Avalonia.Controls.Panel;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    public class CommentActionsButton : Panel
    {
        internal CommentActionsButton(
            ConversationComment comment,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            System.Action editCommentAction)
        {
            mComment = comment;
            mConversationDetailsPanelOperations = conversationDetailsPanelOperations;
            mEditCommentAction = editCommentAction;

            // Deletability is read once here, so the menu does not change if the comment's
            // deletability changes later.
            BuildComponents(comment.CanBeDeleted());
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mEditMenuItem, EditMenuItem_Click);
            // The Delete item exists only when the comment could be deleted at construction, so it
            // is unhooked only if it was built.
            if (mDeleteMenuItem != null) mEventExceptionsCatcher.UnsetClickEvent(mDeleteMenuItem, DeleteMenuItem_Click);
        }

        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Editing itself is left to the owner; this control only forwards the click.
            mEditCommentAction.Invoke();
        }

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mConversationDetailsPanelOperations.Delete(mComment.Info);
        }

        private void BuildComponents(bool isDeleteActionSupported)
        {
            ContextMenu contextMenu = new ContextMenu();
            List<Control> items = new List<Control>();

            mEditMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EditButton));
            mEventExceptionsCatcher.SetClickEvent(mEditMenuItem, EditMenuItem_Click);
            items.Add(mEditMenuItem);

            if (isDeleteActionSupported)
            {
                mDeleteMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Deletelabel));
                mEventExceptionsCatcher.SetClickEvent(mDeleteMenuItem, DeleteMenuItem_Click);
                items.Add(mDeleteMenuItem);
            }

            // The menu lists items in insertion order: Edit first, then Delete when present.
            contextMenu.ItemsSource = items;
            
            AppUiFramework.Controls.DropDownButton dropDownButton = Buttons.CreateSmallFlatDropDownButton(
                PlasticImages.GetImage(PlasticImages.Name.Commands), contextMenu);
            
            Children.Add(dropDownButton);
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        MenuItem mEditMenuItem;
        MenuItem? mDeleteMenuItem;

        readonly ConversationComment mComment;
        readonly IConversationDetailsPanelOperations mConversationDetailsPanelOperations;
        readonly System.Action mEditCommentAction;
    }
}
