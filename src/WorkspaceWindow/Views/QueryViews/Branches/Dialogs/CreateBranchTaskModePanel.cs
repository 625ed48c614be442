/*
 * Shows a panel for creating a branch from an issue-tracker task: a task table on top, and a
 * read-only branch name box beside a comments box below it. The table is given this panel as its
 * selection listener, so each selection change copies the task's printable branch name and title
 * into the two boxes and enables the caller's control only while a branch name is present.
 * Double-tapping a row calls the owning dialog's CreateBranch. When the table's "open task" option
 * is checked, GetTaskToMarkAsOpenData parses the task id back out of the branch name text. Call
 * Dispose when finished to detach the double-tap handler and dispose the table.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using PlasticGui;
using PlasticGui.WorkspaceWindow.IssueTrackers;
using AppUiFramework;
using PlasticAvalonia.Ui;
using Codice.Client.BaseCommands;
using Codice.Client.IssueTracker;
using AppUiFramework.DataGrid;
using PlasticAvalonia.WorkspaceWindow.IssueTrackers;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;

internal class CreateBranchTaskModePanel :
    StackPanel,
    ICreateBranchView,
    ITaskSelectionChangesListener
{
    internal IPlasticIssueTrackerExtension IssueTrackerExtension
    {
        get { return mIssueTrackerExtension.Extension; }
    }

    internal TextBox BranchNameEntry
    {
        get { return mBranchNameEntry; }
    }

    internal TextBox CommentsEntry
    {
        get { return mCommentsTextView; }
    }

    internal TasksTable TasksTable
    {
        get { return mTasksTable; }
    }

    /// <summary>
    /// Not readonly because they are assigned in the build helpers rather than in the constructor;
    /// each one is set before the constructor returns.
    /// </summary>
    TasksTable mTasksTable;
    TextBox mBranchNameEntry;
    TextBox mCommentsTextView;

    internal CreateBranchTaskModePanel(
        IIssueTrackerExtension issueTrackerExtension,
        Control controlToEnableSelectionDidChange,
        ICreateBranchDialog createBranchDialog,
        ValidationArea validationArea)
    {
        mIssueTrackerExtension = issueTrackerExtension;
        mControlToEnableSelectionDidChange = controlToEnableSelectionDidChange;
        mCreateBranchDialog = createBranchDialog;

        // The table and both text boxes are created here, so FillTable must come after this call.
        BuildComponents(validationArea);

        mTasksTable.FillTable();
    }

    internal void Dispose()
    {
        // The handler is detached before the table is disposed, while its List is still valid.
        mEventExceptionsCatcher.UnsetDoubleTappedEvent(mTasksTable.List, TasksTable_DoubleClick);
        mTasksTable.Dispose();
    }

    internal void FocusFirstEntry()
    {
        mTasksTable.FocusTable();
    }

    public string GetBranchName()
    {
        return mBranchNameEntry.Text;
    }

    public string GetComments()
    {
        return mCommentsTextView.Text;
    }

    public TaskToMarkAsOpenData GetTaskToMarkAsOpenData()
    {
        // Returns null when the table's "open task" option is unchecked, so callers treat null as
        // "do not change the task's state".
        if (!mTasksTable.IsOpenTaskInIssueTrackerChecked())
            return null;

        return new TaskToMarkAsOpenData(
            mIssueTrackerExtension.Extension,
            IssueTrackerExtensionTaskIdParser.GetTaskIdToMarkAsOpen(
                mIssueTrackerExtension,
                GetBranchName()),
            IssueTrackerExtensionTaskIdParser.GetIssueTrackerUser(mIssueTrackerExtension));
    }

    void ITaskSelectionChangesListener.TasksSelectionDidChange()
    {
        PlasticTask selectedTask = mTasksTable.GetSelectedTask();

        // With no selected task, both boxes keep their previous text, so the enable check below
        // still uses the last chosen branch name.
        if (selectedTask != null)
        {
            mBranchNameEntry.Text = IssueTrackerExtensionTaskIdParser.
                GetPrintableBranchName(mIssueTrackerExtension, selectedTask.Id);
            mCommentsTextView.Text = selectedTask.Title;
        }

        // The control is enabled only while the branch name box holds text; the box is read-only,
        // so only a selection can change this.
        mControlToEnableSelectionDidChange.IsEnabled = !string.IsNullOrEmpty(mBranchNameEntry.Text);
    }

    void TasksTable_DoubleClick(object sender, RoutedEventArgs args)
    {
        // A double-tap on a row counts as confirming the dialog and runs its CreateBranch.
        ProcessDataGridEvent.DoubleTapped(
            mTasksTable.List,
            mCreateBranchDialog.CreateBranch,
            args);
    }

    void BuildComponents(ValidationArea validationArea)
    {
        mTasksTable = new TasksTable(
            mIssueTrackerExtension.Extension,
            IssueTrackerExtensionTaskIdParser.GetIssueTrackerUser(mIssueTrackerExtension),
            validationArea,
            mControlToEnableSelectionDidChange,
            this,
            false);

        mTasksTable.FilterField.SetCustomMargin(new Thickness(0));

        mEventExceptionsCatcher.SetDoubleTappedEvent(mTasksTable.List, TasksTable_DoubleClick);

        Children.Add(mTasksTable);
        Children.Add(CreateBranchArea());
    }

    Panel CreateBranchArea()
    {
        Grid buttonArea = new Grid();
        // Two equal star columns split the width in half, branch name on the left and comments on
        // the right.
        ColumnDefinition col1 = new ColumnDefinition(0.5, GridUnitType.Star);
        ColumnDefinition col2 = new ColumnDefinition(0.5, GridUnitType.Star);
        buttonArea.ColumnDefinitions.Add(col1);
        buttonArea.ColumnDefinitions.Add(col2);

        Panel branchNameArea = CreateBranchNameArea();
        Panel commentsArea = CreateCommentsArea();

        Grid.SetColumn(branchNameArea, 0);
        Grid.SetColumn(commentsArea, 1);

        buttonArea.Children.Add(branchNameArea);
        buttonArea.Children.Add(commentsArea);

        return buttonArea;
    }

    Panel CreateBranchNameArea()
    {
        // The right margin of 5 leaves a gap between the two columns.
        StackPanel branchNameArea = new StackPanel
        {
            Margin = new Thickness(0, 0, 5, 0)
        };

        TextBlock branchNameLabel = ControlBuilder.TextBlocks.CreateTextBlock(
            PlasticLocalization.GetString(PlasticLocalization.Name.BranchName));

        mBranchNameEntry = ControlBuilder.TextBoxes.CreateTextBox();
        // Read-only and disabled, so the user cannot edit the name; it is filled only from the
        // selected task.
        mBranchNameEntry.IsReadOnly = true;
        mBranchNameEntry.IsEnabled = false;
        mBranchNameEntry.Margin = new Thickness(0, 5, 0, 0);

        branchNameArea.Children.Add(branchNameLabel);
        branchNameArea.Children.Add(mBranchNameEntry);

        return branchNameArea;
    }

    Panel CreateCommentsArea()
    {
        StackPanel commentsArea = new StackPanel();

        TextBlock commentsLabel = ControlBuilder.TextBlocks.CreateTextBlock(
            PlasticLocalization.GetString(PlasticLocalization.Name.BranchComment));

        mCommentsTextView = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
        // Caps the multiline box at 60 so that long task titles do not push the dialog taller.
        mCommentsTextView.MaxHeight = COMMENTS_MAX_HEIGHT;
        mCommentsTextView.Margin = new Thickness(0, 5, 0, 0);

        commentsArea.Children.Add(commentsLabel);
        commentsArea.Children.Add(mCommentsTextView);

        return commentsArea;
    }

    readonly IIssueTrackerExtension mIssueTrackerExtension;
    readonly Control mControlToEnableSelectionDidChange;
    readonly ICreateBranchDialog mCreateBranchDialog;

    readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
        new AppUiFramework.Exceptions.EventExceptionsCatcher();

    internal interface ICreateBranchDialog
    {
        void CreateBranch();
    }

    const int COMMENTS_MAX_HEIGHT = 60;
}
