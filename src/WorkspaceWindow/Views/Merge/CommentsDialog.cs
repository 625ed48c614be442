/*
 * Modal dialog that asks for a checkin comment and returns the typed text, along with whether the
 * user confirmed with the checkin button. A RecentCommentsPanel docked next to the text box
 * receives the dialog as its IRecentComments target, so choosing a recent comment replaces the
 * text through SetComments. Both buttons are wired through an EventExceptionsCatcher, and Dispose
 * removes those same handlers and disposes the panel.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    internal class CommentsDialog : PlasticDialog, RecentCommentsMenu.IRecentComments, IDisposable
    {
        /// <summary>
        /// Shows the dialog synchronously over the given window. bCancel is true for any result
        /// other than DialogResult.Ok, so closing the window by other means also counts as a
        /// cancel. The text is read before the using block disposes the dialog and is returned even
        /// on cancel, so callers must check bCancel first.
        /// </summary>
        internal static string GetComments(Guid wkId, Window window, out bool bCancel)
        {
            using (CommentsDialog dlg = new CommentsDialog(wkId))
            {
                bCancel = dlg.ShowDialogSync<DialogResult>(window) != DialogResult.Ok;
                return dlg.mCommentText.Text;
            }
        }

        CommentsDialog(Guid wkId)
        {
            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.CommentForTheChangeset);

            Width = DIALOG_WIDTH;

            // BuildComponents creates mCommentText, so it must run before the focus request below,
            // which would otherwise dereference a null field.
            BuildComponents(wkId);

            mCommentText.FocusAsync();
        }

        /// <summary>
        /// Replaces the whole comment rather than appending, so any text already typed is
        /// discarded.
        /// </summary>
        void RecentCommentsMenu.IRecentComments.SetComments(string comments)
        {
            mCommentText.Text = comments;
        }

        /// <summary>
        /// Each SetClickEvent pair in BuildComponents has a matching UnsetClickEvent here; a button
        /// or handler added there must also be unhooked here.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCheckinButton, CheckinButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);

            mRecentCommentsPanel.Dispose();
        }

        void CheckinButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(Guid wkId)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.CommentForTheChangeset));

            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.CheckinHint));

            AddComponents(new Control[]
            {
                CreateCommentsArea(wkId)
            });

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));

            // IsCancel lets Escape trigger CancelButton_Click, and IsDefault below lets Enter
            // trigger CheckinButton_Click. Both close the dialog with the result that GetComments
            // turns into bCancel.
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            mCheckinButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckInButton));

            mCheckinButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mCheckinButton, CheckinButton_Click);

            AddButtons(mCheckinButton, mCancelButton, null);
        }

        /// <summary>
        /// Wraps the multiline text box and the recent comments panel in a rounded, bordered frame.
        /// The text box has its own border and padding set to zero so the frame supplies the only
        /// visible edge.
        /// </summary>
        Border CreateCommentsArea(Guid wkId)
        {
            Border result = new Border();
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Background);
            result.CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Normal);
            result.BorderThickness = new Thickness(1);
            result.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextBoxBorder);
            result.Padding = new Thickness(7, 5, 5, 3);

            mCommentText = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mCommentText.Height = COMMENTS_TEXTBOX_HEIGHT;
            mCommentText.BorderThickness = new Thickness(0);
            mCommentText.Padding = new Thickness(0);

            // The panel is given this dialog as its IRecentComments callback and the
            // "PendingChangesView" name as a fixed string argument; it is disposed in Dispose.
            mRecentCommentsPanel = new RecentCommentsPanel(
                wkId, this, "PendingChangesView");

            var dockPanel = new DockPanel();
            dockPanel.AddChildren(null, null, mCommentText, null, mRecentCommentsPanel, DockPanelChildrenOrder.Default);
            dockPanel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.IndentedAreaBackground);

            result.Child = dockPanel;

            return result;
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        TextBox mCommentText;
        Button mCheckinButton;
        Button mCancelButton;
        RecentCommentsPanel mRecentCommentsPanel;

        /// <summary>
        /// Sizes in device-independent pixels: the comment box is 150 high and the dialog 600 wide.
        /// </summary>
        const int COMMENTS_TEXTBOX_HEIGHT = 150;
        const int DIALOG_WIDTH = 600;
    }
}
