/*
 * Lets the user pick pending issue-tracker tasks to link and choose whether to mark them as open.
 * SelectTasksToBeLinkedAsync loads the tasks off the UI thread and shows the dialog with one text
 * row per task. After the dialog closes, it maps each selected row text back to its task through
 * the row's index in mTaskTexts, which lists the texts in task order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.Client.IssueTracker;

using PlasticGui;
using PlasticGui.WorkspaceWindow.IssueTrackers;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.IssueTrackers
{
    /// <summary>
    /// What the dialog returns: Result is true only when it closed with OK, and LinkedTasks starts
    /// as an empty list.
    /// </summary>
    internal class SelectTasksToBeLinkedData
    {
        internal bool Result;
        internal List<PlasticTask> LinkedTasks = new List<PlasticTask>();
        internal bool MarkAsOpen;
    }

    /// <summary>
    /// Lists the issue tracker's pending tasks of the user to pick the ones a checkin links to,
    /// and whether they are marked as open.
    /// </summary>
    internal class SelectTasksToBeLinkedDialog : PlasticDialog, IDisposable
    {
        internal static async Task<SelectTasksToBeLinkedData> SelectTasksToBeLinkedAsync(
            IIssueTrackerExtension issueTrackerExtension, Window window)
        {
            // Task.Run keeps the tracker query off the UI thread. An exception the query throws
            // surfaces at this await, before any dialog is shown.
            List<PlasticTask> tasks = await Task.Run(() =>
                issueTrackerExtension.Extension.GetPendingTasks(
                    IssueTrackerExtensionTaskIdParser.GetIssueTrackerUser(issueTrackerExtension)));

            using (SelectTasksToBeLinkedDialog dlg = new SelectTasksToBeLinkedDialog(tasks))
            {
                DialogResult dialogResult = await dlg.ShowDialog<DialogResult>(window);

                SelectTasksToBeLinkedData result = new SelectTasksToBeLinkedData();
                // The selection and the check box are read even when the dialog was cancelled, so
                // callers test Result first.
                result.Result = dialogResult == DialogResult.Ok;
                // The list items are the task texts, so the selected items are strings. IndexOf
                // returns the first row with that text, and that row's index is the task's index.
                result.LinkedTasks = dlg.mTasksList.SelectedItems.Cast<string>()
                    .Select(text => tasks[dlg.mTaskTexts.IndexOf(text)]).ToList();
                // IsChecked is a nullable bool; only true counts, and null or false give false.
                result.MarkAsOpen = dlg.mMarkAsOpenCheckBox.IsChecked == true;
                return result;
            }
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
        }

        SelectTasksToBeLinkedDialog(List<PlasticTask> tasks)
        {
            // Each row reads as id, colon, title. For example, task 42 titled Fix login reads 42:
            // Fix login.
            mTaskTexts = tasks.Select(t => string.Format("{0}: {1}", t.Id, t.Title)).ToList();

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.SelectTasksToBeLinkedTitle);
            Width = DIALOG_WIDTH;

            BuildComponents();
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.SelectTasksToBeLinkedTitle));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.SelectTasksToBeLinkedExplanation));

            mTasksList = new ListBox();
            // Multiple with Toggle lets a click add a row to the selection or remove it, without
            // modifier keys.
            mTasksList.SelectionMode = SelectionMode.Multiple | SelectionMode.Toggle;
            mTasksList.Height = LIST_HEIGHT;
            mTasksList.ItemsSource = mTaskTexts;

            mMarkAsOpenCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MarkTasksAsOpen));

            AddComponents(mTasksList, mMarkAsOpenCheckBox);

            mOkButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.LinkTasksButton));
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Clicked);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            AddButtons(mOkButton, mCancelButton);
        }

        ListBox mTasksList;
        CheckBox mMarkAsOpenCheckBox;
        Button mOkButton;
        Button mCancelButton;

        readonly List<string> mTaskTexts;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 600;
        const int LIST_HEIGHT = 250;
    }
}
