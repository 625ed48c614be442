/*
 * Checks how ReviewCommentsView saves and edits comments, using a stub operations object. The view
 * shows an existing comment owned by alice (Id 7) and a new empty one (Id 0), with alice as the
 * current user. Typing into the new comment with the second type segment selected saves it through
 * AddComment. Editing the existing comment and then cancelling restores its text without calling
 * EditComment.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using AvaloniaEdit;
using Xunit;

using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;

using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Comments;

namespace PlasticAvalonia.Tests.MergeRequests
{
    public class LineCommentViewTests
    {
        [AvaloniaFact]
        public void ANewCommentIsSavedWithItsTypeAndAnOwnCommentIsEditedOrLeftAsItWas()
        {
            Operations operations = new Operations();
            Window window = new Window();
            // The view is hosted in a shown window so its child controls are created and laid out.
            ReviewCommentsView view = new ReviewCommentsView(window, operations, null, null);
            window.Content = view;
            window.Show();

            CodeReviewCommentInfo own = new CodeReviewCommentInfo
            {
                Id = 7, Owner = new SEID("alice"), Comment = "old text", Type = CodeReviewCommentType.Comment
            };
            CodeReviewCommentInfo newOne = new CodeReviewCommentInfo
            {
                Id = 0, Owner = new SEID("alice"), Comment = string.Empty, Type = CodeReviewCommentType.Comment
            };
            // Both comments have indent 0, and the view adds one ReviewCommentView per entry in
            // list order, which the indexes below rely on.
            view.SetData(-1, new List<CodeReviewCommentIndented>
            {
                new CodeReviewCommentIndented(own, 0), new CodeReviewCommentIndented(newOne, 0)
            }, new SEID("alice"), "local");

            ReviewCommentView ownView = (ReviewCommentView)view.CommentsPanel.Children[0];
            ReviewCommentView newView = (ReviewCommentView)view.CommentsPanel.Children[1];

            // Segment 1 selects the Question type, as the expected "why? Question" below shows.
            newView.ChangeCommentTypePanel.ButtonGroup.SelectedSegment = 1;
            Editor(newView).Text = "why?";
            Click(newView.ReplySaveButton);
            Assert.Equal("why? Question", operations.Added);

            // Entering edit mode relabels the reply/save button as Save.
            Click(ownView.EditButton);
            Assert.Equal(PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton),
                ownView.ReplySaveButton.Content);
            Editor(ownView).Text = "new text";
            // While editing, the delete/cancel button acts as cancel: the editor goes back to "old
            // text" and EditComment is never called.
            Click(ownView.DeleteCancelButton);
            Assert.Equal("old text", Editor(ownView).Text);
            Assert.Null(operations.Edited);
        }

        /// <summary>
        /// Returns the first AvaloniaEdit TextEditor inside the comment view; First throws if it
        /// has none.
        /// </summary>
        static TextEditor Editor(ReviewCommentView view)
        {
            return view.GetLogicalDescendants().OfType<TextEditor>().First();
        }

        /// <summary>
        /// Raises the click event directly, without checking whether the button is enabled or
        /// visible.
        /// </summary>
        static void Click(Button button)
        {
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Records the text and type passed to AddComment as "text Type", and the text passed to
        /// EditComment. All other operations do nothing.
        /// </summary>
        class Operations : IReviewCommentOperations
        {
            internal string Added;
            internal string Edited;

            public void AddComment(string text, CodeReviewCommentType type, IProgressControls progressControls)
            {
                Added = text + " " + type;
            }

            public void ReplyComment(
                CodeReviewCommentInfo parent, string text, CodeReviewCommentType type,
                IProgressControls progressControls) { }

            public void EditComment(
                CodeReviewCommentInfo comment, string text, CodeReviewCommentType type,
                IProgressControls progressControls)
            {
                Edited = text;
            }

            public void DeleteComment(CodeReviewCommentInfo comment, IProgressControls progressControls) { }
            public void DiscardComment(CodeReviewCommentInfo comment, IProgressControls progressControls) { }
            public void CancelNewComment() { }
        }
    }
}
