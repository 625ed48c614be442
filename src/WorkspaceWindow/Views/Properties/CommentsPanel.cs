/*
 * Shows the comment of a selected repository object and lets the user edit it. In view mode the
 * comment is read-only selectable text in a height-capped scroller; in edit mode it is a multiline
 * text box with Save and Cancel. When the selection changes, any text still being edited is stored
 * as a draft keyed by the old object's GUID, the panel returns to view mode, and edit mode reopens
 * if the new object has a draft. Save sends the update through a thread waiter; on success it
 * drops the draft, refreshes the text only if that object is still selected, and asks the
 * workspace window to update its title and history and branches views. Button handlers are
 * attached through an exceptions catcher while the controls are built and are detached in Dispose.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Exceptions;
using AppUiFramework.Controls;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.Properties
{
    internal class CommentsPanel : DockPanel
    {
        internal Avalonia.Controls.Button EditButton { get { return mEditButton; } }
        internal ScrollViewer CommentsScroller { get { return mCommentsScroller; } }

        /// <summary>
        /// The out parameters let BuildComponents assign every readonly control field. When
        /// bFillCommentArea is true, the read-only scroller gets no MaxHeight, so it can grow with
        /// the panel.
        /// </summary>
        internal CommentsPanel(RepositorySpec repSpec, IWorkspaceWindow workspaceWindow, bool bFillCommentArea = false)
        {
            mRepSpec = repSpec;
            mWorkspaceWindow = workspaceWindow;
            BuildComponents(bFillCommentArea, out mCommentsTitleTextBlock, out mEditButton, out mSaveButton,
                out mCancelButton, out mCommentsTextBlock, out mCommentsScroller, out mCommentsTextBox);
        }

        /// <summary>
        /// Detaches only the three click handlers attached in BuildHeaderArea; drafts and the
        /// selection are left as they are.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mEditButton, EditButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        /// <summary>
        /// Hides the title, Edit button and read-only scroller, and resets the text to the italic
        /// placeholder; mIsEditing and mSelectedObject are not changed here.
        /// </summary>
        internal void Clear()
        {
            mCommentsTitleTextBlock.IsVisible = false;
            mEditButton.IsVisible = false;
            mCommentsScroller.IsVisible = false;
            SetCommentText(string.Empty);
        }

        /// <summary>
        /// Only the stored spec changes and the shown comment is not reloaded; a save already
        /// running keeps the spec it captured at click time.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        /// <summary>
        /// repObject is dereferenced and must not be null; PropertiesPanel routes null to Clear
        /// instead. The draft must be persisted before mSelectedObject is replaced, because
        /// PersistCommentDraftIfNeeded keys it by the still-current object's GUID.
        /// </summary>
        internal void UpdateSelectedObject(RepObjectInfo repObject)
        {
            PersistCommentDraftIfNeeded();
            ExitEditMode();
            mSelectedObject = repObject;
            mCommentsTitleTextBlock.IsVisible = true;
            // ExitEditMode has just made Edit visible, so it is reset here: an object whose Id is
            // -1 gets no Edit button.
            mEditButton.IsVisible = repObject.Id != -1;
            SetCommentText(RepObjectPropertiesView.GetComment(repObject).ReplaceTabsBySpaces());
            // Runs last so that a stored draft overrides the comment just shown by switching back
            // to edit mode with the draft text.
            TryRestoreCommentDraft(repObject);
        }

        /// <summary>
        /// The text, object and spec are copied into locals before the work starts, so a selection
        /// or spec change while the save runs does not change what is saved.
        /// </summary>
        private void SaveButton_Click(object sender, System.EventArgs args)
        {
            string newComment = mCommentsTextBox.Text;
            RepObjectInfo savedObject = mSelectedObject;
            RepositorySpec repSpec = mRepSpec;

            // The first delegate does the update; the second runs after it and reads
            // waiter.Exception to learn whether it failed.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    PlasticGui.Plastic.API.UpdateObjectComment(
                        repSpec, savedObject, newComment);
                },
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        // On failure the draft, the text box and edit mode stay as they are, so
                        // the user can try again.
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The draft is removed for the saved object even if another object is now
                    // selected, so returning to it later does not reopen stale text.
                    if (savedObject != null)
                        mCommentDrafts.Remove(savedObject.GUID);

                    // Reference comparison: if the user has moved to another object while the save
                    // ran, the new text must not appear under that other object.
                    if (savedObject == mSelectedObject)
                    {
                        SetCommentText(newComment ?? string.Empty);
                        ExitEditMode();
                    }

                    // The null-conditional calls allow a panel constructed with a null workspace
                    // window.
                    mWorkspaceWindow?.UpdateTitle();
                    mWorkspaceWindow?.RefreshView(ViewType.HistoryView);
                    mWorkspaceWindow?.RefreshView(ViewType.BranchesView);
                });
        }

        /// <summary>
        /// Discards the draft for the current object and shows its stored comment again, with tabs
        /// replaced as in UpdateSelectedObject.
        /// </summary>
        private void CancelButton_Click(object sender, System.EventArgs args)
        {
            ClearCommentDraft();

            string comment = mSelectedObject != null ?
                RepObjectPropertiesView.GetComment(mSelectedObject).ReplaceTabsBySpaces() :
                string.Empty;

            SetCommentText(comment);
            ExitEditMode();
        }

        /// <summary>
        /// Does nothing when no object is selected; otherwise removing a missing key is harmless.
        /// </summary>
        private void ClearCommentDraft()
        {
            if (mSelectedObject == null)
                return;

            mCommentDrafts.Remove(mSelectedObject.GUID);
        }

        /// <summary>
        /// Editing starts from the object's stored comment, not from any draft; drafts are reopened
        /// only by TryRestoreCommentDraft.
        /// </summary>
        private void EditButton_Click(object sender, System.EventArgs args)
        {
            string comment = mSelectedObject != null ?
                RepObjectPropertiesView.GetComment(mSelectedObject).ReplaceTabsBySpaces() :
                string.Empty;

            EnterEditMode(comment);
        }

        /// <summary>
        /// The scroller and the text box share one Grid cell, so one is hidden and the other shown.
        /// The focus call is not awaited.
        /// </summary>
        private void EnterEditMode(string text)
        {
            mIsEditing = true;

            mCommentsScroller.IsVisible = false;
            mCommentsTextBox.IsVisible = true;
            mEditButton.IsVisible = false;
            mSaveButton.IsVisible = true;
            mCancelButton.IsVisible = true;
            mCommentsTextBox.Text = text;

            mCommentsTextBox.SelectAllAndFocusAsync();
        }

        /// <summary>
        /// Edit is always made visible here, so callers that need it hidden must reset it
        /// afterwards, as UpdateSelectedObject does for Id -1.
        /// </summary>
        private void ExitEditMode()
        {
            mIsEditing = false;

            mCommentsScroller.IsVisible = true;
            mCommentsTextBox.IsVisible = false;
            mEditButton.IsVisible = true;
            mSaveButton.IsVisible = false;
            mCancelButton.IsVisible = false;
        }

        /// <summary>
        /// For null or empty text the localized placeholder is shown in italics; for example ""
        /// gives the italic placeholder, while "Fix build" is shown as is in the normal style.
        /// </summary>
        private void SetCommentText(string comment)
        {
            bool isEmpty = string.IsNullOrEmpty(comment);
            mCommentsTextBlock.Text = isEmpty ?
                PlasticLocalization.GetString(PlasticLocalization.Name.EmptyObjectCommentPlaceHolder) :
                comment;

            mCommentsTextBlock.FontStyle = isEmpty ?
                FontStyle.Italic :
                FontStyle.Normal;
        }

        /// <summary>
        /// A draft is kept only while editing with an object selected, and it overwrites any
        /// earlier draft for the same GUID. Unchanged text is stored too, so returning to that
        /// object reopens the editor.
        /// </summary>
        private void PersistCommentDraftIfNeeded()
        {
            if (!mIsEditing)
                return;

            if (mSelectedObject == null)
                return;

            mCommentDrafts[mSelectedObject.GUID] = mCommentsTextBox.Text;
        }

        /// <summary>
        /// With no draft for the new object the panel stays in view mode; a null draft value
        /// reopens the editor empty.
        /// </summary>
        private void TryRestoreCommentDraft(RepObjectInfo selectedObject)
        {
            if (!mCommentDrafts.TryGetValue(selectedObject.GUID, out string draft))
                return;

            EnterEditMode(draft ?? string.Empty);
        }

        /// <summary>
        /// Builds the header (title and buttons) and the comment area and adds them to this
        /// DockPanel with AddChildren; the null arguments leave those slots empty.
        /// </summary>
        private void BuildComponents(
            bool bFillCommentArea,
            out TextBlock commentsTitleTextBlock,
            out Avalonia.Controls.Button editButton,
            out Avalonia.Controls.Button saveButton,
            out Avalonia.Controls.Button cancelButton,
            out SelectableTextBlock commentsTextBlock,
            out ScrollViewer commentsScroller,
            out TextBox commentsTextBox)
        {
            this.AddChildren(
                BuildHeaderArea(
                    out commentsTitleTextBlock,
                    out editButton,
                    out saveButton,
                    out cancelButton),
                null,
                BuildCommentsArea(
                    bFillCommentArea,
                    out commentsTextBlock,
                    out commentsScroller,
                    out commentsTextBox),
                null,
                null
            );
        }

        /// <summary>
        /// The title and all three buttons start hidden; UpdateSelectedObject shows the title and
        /// Edit, and only EnterEditMode shows Save and Cancel.
        /// </summary>
        private DockPanel BuildHeaderArea(
            out TextBlock commentsTitleTextBlock,
            out Avalonia.Controls.Button editButton,
            out Avalonia.Controls.Button saveButton,
            out Avalonia.Controls.Button cancelButton)
        {
            DockPanel result = new DockPanel();

            commentsTitleTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentHeaderTitle));
            commentsTitleTextBlock.FontWeight = FontWeight.Bold;
            commentsTitleTextBlock.Margin = new Thickness(0, 3);
            commentsTitleTextBlock.VerticalAlignment = VerticalAlignment.Center;
            commentsTitleTextBlock.IsVisible = false;

            editButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.EditButton));
            editButton.VerticalAlignment = VerticalAlignment.Center;
            editButton.MinHeight = 0;
            editButton.Padding = new Thickness(8, 2);
            editButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(editButton, EditButton_Click);

            saveButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton));
            saveButton.VerticalAlignment = VerticalAlignment.Center;
            saveButton.MinHeight = 0;
            saveButton.Padding = new Thickness(8, 2);
            saveButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(saveButton, SaveButton_Click);

            cancelButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.VerticalAlignment = VerticalAlignment.Center;
            cancelButton.MinHeight = 0;
            cancelButton.Padding = new Thickness(8, 2);
            cancelButton.Margin = new Thickness(5, 0, 0, 0);
            cancelButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Click);

            // The title goes in one slot and the three buttons share another; the null arguments
            // leave the other slots empty.
            result.AddChildren<Control>(
                null,
                new Control[] { commentsTitleTextBlock },
                null,
                new Control[] { editButton, saveButton, cancelButton },
                null);

            return result;
        }

        /// <summary>
        /// Both the scroller and the text box are added to the same Grid cell, so the visible one
        /// takes the same place. The editor has a fixed 90 height; the viewer is capped at 100
        /// unless bFillCommentArea is set.
        /// </summary>
        private Panel BuildCommentsArea(
            bool bFillCommentArea,
            out SelectableTextBlock commentsTextBlock,
            out ScrollViewer commentsScroller,
            out TextBox commentsTextBox)
        {
            Grid result = new Grid();

            commentsTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            commentsTextBlock.TextWrapping = Avalonia.Media.TextWrapping.Wrap;

            commentsScroller = new ScrollViewer();
            commentsScroller.MinWidth = 100;
            if (!bFillCommentArea)
                commentsScroller.MaxHeight = COMMENTS_MAX_HEIGHT;
            commentsScroller.Content = commentsTextBlock;
            commentsScroller.Margin = new Thickness(0, 5, 0, 5);

            commentsTextBox = AppUiFramework.ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            commentsTextBox.Height = EDIT_TEXTAREA_HEIGHT;
            commentsTextBox.VerticalAlignment = VerticalAlignment.Top;
            commentsTextBox.IsVisible = false;
            commentsTextBox.Margin = new Thickness(0, 5, 0, 5);

            result.Children.Add(commentsScroller);
            result.Children.Add(commentsTextBox);

            return result;
        }

        const int EDIT_TEXTAREA_HEIGHT = 90;
        const int COMMENTS_MAX_HEIGHT = 100;

        /// <summary>
        /// True from EnterEditMode until ExitEditMode; it decides whether changing the selection
        /// stores a draft.
        /// </summary>
        bool mIsEditing;
        RepositorySpec mRepSpec;

        /// <summary>
        /// Null until the first UpdateSelectedObject; later it is replaced on each selection, and a
        /// running save compares against it.
        /// </summary>
        RepObjectInfo mSelectedObject;
        readonly TextBlock mCommentsTitleTextBlock;
        readonly Avalonia.Controls.Button mEditButton;
        readonly Avalonia.Controls.Button mSaveButton;
        readonly Avalonia.Controls.Button mCancelButton;
        readonly SelectableTextBlock mCommentsTextBlock;
        readonly ScrollViewer mCommentsScroller;
        readonly TextBox mCommentsTextBox;
        readonly IWorkspaceWindow mWorkspaceWindow;

        /// <summary>
        /// Unsaved edit text per object GUID, kept for the life of the panel; entries are removed
        /// on a successful save or on Cancel.
        /// </summary>
        readonly Dictionary<System.Guid, string> mCommentDrafts = new Dictionary<System.Guid, string>();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
