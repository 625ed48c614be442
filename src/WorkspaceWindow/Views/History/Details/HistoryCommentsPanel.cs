using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.Details
{
    /// <summary>
    /// The comment of the selected history entry, as text that can be selected and copied.
    /// </summary>
    internal class HistoryCommentsPanel : Border
    {
        internal HistoryCommentsPanel()
        {
            mCommentTextBox = TextBoxes.CreateSelectableLabel();
            mCommentTextBox.TextWrapping = TextWrapping.Wrap;
            Child = mCommentTextBox;
        }

        internal void SetComment(string comment, bool bIsEditable)
        {
            mCommentTextBox.Text = comment ?? string.Empty;
            mCommentTextBox.IsReadOnly = !bIsEditable;
        }

        /// <summary>
        /// Nothing was attached to the text box, so there is nothing to detach; the text goes.
        /// </summary>
        internal void Dispose()
        {
            mCommentTextBox.Text = string.Empty;
        }

        readonly TextBox mCommentTextBox;
    }
}
