/*
 * Builds a small flat drop-down button whose context menu offers to edit or delete one
 * conversation comment. The constructor stores the comment, the operations object and the edit
 * callback before building the menu, so the click handlers can rely on those fields. Edit runs the
 * supplied callback, and delete passes the comment's info to the operations object. The owner must
 * call Dispose to detach the two click handlers attached while building.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Menu;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    public class CommentActionsButton : Panel
    {
        internal CommentActionsButton(
            ConversationComment comment,
            IConversationCommentOperations conversationCommentOperations,
            Action editCommentAction)
        {
            mComment = comment;
            mConversationCommentOperations = conversationCommentOperations;
            mEditCommentAction = editCommentAction;

            BuildComponents();
        }

        /// <summary>
        /// Detaches the handlers through the same translator instance that attached them in
        /// BuildComponents. Both menu items are non-null here because the constructor always builds
        /// them.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mEditMenuItem, EditMenuItem_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mDeleteMenuItem, DeleteMenuItem_Click, mEventsTranslator);
        }

        /// <summary>
        /// Only forwards to the callback. ConversationCommentPanel supplies its comment panel's
        /// EnterEditMode here.
        /// </summary>
        void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mEditCommentAction.Invoke();
        }

        /// <summary>
        /// No confirmation is asked and nothing changes in this control. The deletion is left to
        /// the operations object, which gets the comment's info to identify it.
        /// </summary>
        void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mConversationCommentOperations.Delete(mComment.Info);
        }

        void BuildComponents()
        {
            ContextMenu menu = new ContextMenu();
            mEditMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EditCommentContextMenuOption));
            mDeleteMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DeleteCommentContextMenuOption));

            EventExceptionsCatcher.SetClickEvent(
                mEditMenuItem, EditMenuItem_Click, mEventsTranslator);
            EventExceptionsCatcher.SetClickEvent(
                mDeleteMenuItem, DeleteMenuItem_Click, mEventsTranslator);

            // Both items stay in fields because Dispose needs the same instances to detach their
            // handlers.
            List<Control> menuItems = new List<Control>()
            {
                mEditMenuItem,
                mDeleteMenuItem
            };
            menu.ItemsSource = menuItems;

            AppUiFramework.Controls.DropDownButton button = ControlBuilder.Buttons.CreateSmallFlatDropDownButton(
                PlasticImages.GetImage(PlasticImages.Name.IconMenuTriggerVertical),
                menu);

            Children.Add(button);
        }

        readonly ConversationComment mComment;
        readonly IConversationCommentOperations mConversationCommentOperations;
        readonly Action mEditCommentAction;
        MenuItem mEditMenuItem;
        MenuItem mDeleteMenuItem;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
