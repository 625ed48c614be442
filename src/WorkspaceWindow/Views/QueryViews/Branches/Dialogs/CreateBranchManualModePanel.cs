/*
 * Holds the name and comment text boxes for a new branch, and keeps a control supplied by the
 * caller enabled only while the name box has text. The constructor builds the boxes and subscribes
 * to name changes before it writes the proposed name. Dispose removes that one subscription.
 */
using System;

using Avalonia;
using Avalonia.Controls;

using AppUiFramework.ControlBuilder;

using PlasticGui;
using PlasticGui.WorkspaceWindow.IssueTrackers;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs
{
    /// <summary>
    /// The manual tab of the create branch dialog: the name and comment of the new branch. The
    /// create button is enabled only while there is a name.
    /// </summary>
    internal class CreateBranchManualModePanel : StackPanel, ICreateBranchView, IDisposable
    {
        internal TextBox BranchNameEntry { get { return mBranchNameEntry; } }
        internal TextBox CommentsEntry { get { return mCommentsTextView; } }

        internal CreateBranchManualModePanel(
            Control controlToEnableSelectionDidChange, string proposedBranchName)
        {
            // The panel only toggles IsEnabled on this control. The caller keeps and lays it out.
            mControlToEnableSelectionDidChange = controlToEnableSelectionDidChange;

            BuildComponents();

            // The name box is created in BuildComponents, so the proposed name can only be written
            // after that call.
            mBranchNameEntry.Text = proposedBranchName;
        }

        internal void FocusFirstEntry()
        {
            mBranchNameEntry.Focus();
        }

        public string GetBranchName()
        {
            return mBranchNameEntry.Text;
        }

        public string GetComments()
        {
            return mCommentsTextView.Text;
        }

        /// <summary>
        /// The manual tab has no issue-tracker task to offer, so this always returns null. Callers
        /// of ICreateBranchView must accept a null here.
        /// </summary>
        public TaskToMarkAsOpenData GetTaskToMarkAsOpenData()
        {
            return null;
        }

        /// <summary>
        /// This unhooks only the name handler. The panel subscribes to nothing else.
        /// </summary>
        public void Dispose()
        {
            mBranchNameEntry.TextChanged -= BranchNameEntry_TextChanged;
        }

        void BranchNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null or empty name disables the control. A name of only spaces still counts as a
            // name and enables it.
            mControlToEnableSelectionDidChange.IsEnabled = !string.IsNullOrEmpty(mBranchNameEntry.Text);
        }

        void BuildComponents()
        {
            Spacing = SPACING;

            mBranchNameEntry = TextBoxes.CreateTextBox();
            mBranchNameEntry.TextChanged += BranchNameEntry_TextChanged;

            mCommentsTextView = TextBoxes.CreateTextBoxMultiline(string.Empty);
            mCommentsTextView.Height = COMMENTS_HEIGHT;

            Children.Add(TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchName)));
            Children.Add(mBranchNameEntry);
            Children.Add(TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchComment)));
            Children.Add(mCommentsTextView);
        }

        TextBox mBranchNameEntry;
        TextBox mCommentsTextView;

        readonly Control mControlToEnableSelectionDidChange;

        const double SPACING = 5;
        const double COMMENTS_HEIGHT = 100;
    }
}
