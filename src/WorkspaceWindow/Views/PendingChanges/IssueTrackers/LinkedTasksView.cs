/*
 * Side panel that lists issue-tracker tasks to be linked, one LinkedTaskPanel per task, with
 * buttons to reload the list and to add tasks through a selection dialog. The panels in
 * mTasksTable are the only state: the task list, the ids and the mark-as-open flags are all read
 * back from them. A reload fetches the tasks for the current ids on a background thread, then
 * rebuilds the panels while keeping each task's mark-as-open flag. GetTaskToBeLinkedData takes a
 * snapshot of the panels together with the extension and its user.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.Client.IssueTracker;
using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticGui;
using PlasticGui.WorkspaceWindow.IssueTrackers;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.IssueTrackers;
using PlasticAvalonia.WorkspaceWindow.IssueTrackers;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.IssueTrackers
{
    internal class LinkedTasksView : Grid,
        ITasksViewOperations,
        IDisposable,
        IRefreshableView
    {
        /// <summary>
        /// Must be set before refreshing, adding tasks or building link data, because each of those
        /// dereferences it.
        /// </summary>
        internal IssueTrackerExtension IssueTrackerExtension;

        internal Button RefreshButton { get { return mRefreshButton; } }
        internal Button AddTaskButton { get { return mAddTaskButton; } }
        internal Panel TasksTable { get { return mTasksTable; } }

        internal LinkedTasksView(
            PlasticWindow plasticWindow,
            NotifyStatusBar notifyStatusBar,
            Action onCloseAction)
        {
            mPlasticWindow = plasticWindow;
            BuildComponents(notifyStatusBar, onCloseAction);
        }

        void IDisposable.Dispose()
        {
            // Undoes the wiring done at construction: unregisters from the workspace view,
            // releases the header and the button handlers, then disposes every task panel.
            mPlasticWindow.WorkspacePanel.WorkspaceView.UnregisterView(
                ViewType.LinkedTasksView, this, this, null);

            mHeader.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton,
                RefreshButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(mAddTaskButton,
                AddTaskButton_Click);

            CleanTasks();
        }

        internal TaskToBeLinkedData GetTaskToBeLinkedData()
        {
            // Builds the data from the panels as they stand now, together with the issue-tracker
            // user taken from the extension.
            return new TaskToBeLinkedData(
                IssueTrackerExtension,
                GetTasks(),
                GetMarkAsOpenTasks(),
                IssueTrackerExtensionTaskIdParser.GetIssueTrackerUser(
                    IssueTrackerExtension));
        }

        internal void CleanTasks()
        {
            // Disposes each panel before the children are cleared. The cast assumes every child is
            // a LinkedTaskPanel, which is what CreateTaskPanel adds.
            foreach (Control control in mTasksTable.Children)
            {
                LinkedTaskPanel panel = (LinkedTaskPanel)control;
                panel.Dispose();
            }

            mTasksTable.Children.Clear();
        }

        void IRefreshableView.Refresh()
        {
            FillView();
        }

        /// <summary>
        /// Lets a task panel open its task through the current extension.
        /// </summary>
        void ITasksViewOperations.OpenTaskExternally(string taskId)
        {
            IssueTrackerExtension.Extension.OpenTaskExternally(taskId);
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            FillView();
        }

        async void AddTaskButton_Click(object sender, EventArgs e)
        {
            try
            {
                SelectTasksToBeLinkedData issuesToBeLinkedData =
                    await SelectTasksToBeLinkedDialog.SelectTasksToBeLinkedAsync(
                    IssueTrackerExtension, mPlasticWindow);

                // A cancelled dialog leaves the list unchanged. Otherwise, every selected task
                // gets the same mark-as-open choice.
                if (!issuesToBeLinkedData.Result)
                    return;

                AddTaskList(issuesToBeLinkedData.LinkedTasks, issuesToBeLinkedData.MarkAsOpen);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void FillView()
        {
            // Ignores refresh requests while a reload is running, so two background loads never
            // race to rebuild the panels.
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            // Reads the ids and mark-as-open flags from the panels here, on the UI thread, before
            // the work moves to the background.
            List<string> taskIds = GetTaskIds();
            List<string> markAsOpenTasks = GetMarkAsOpenTasks();

            mProgressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Updating));

            List<PlasticTask> tasks = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Runs on the waiter's background thread and writes only the captured tasks
                    // variable, which the after-operation delegate then reads.
                    tasks = Plastic.API.LoadTasks(
                        IssueTrackerExtension.Extension,
                        taskIds);
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        if (waiter.Exception != null)
                        {
                            // On failure, the error is shown and the existing panels are left as
                            // they were.
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        UpdateTaskList(
                            tasks,
                            markAsOpenTasks);
                    }
                    finally
                    {
                        // Runs on both the success and the failure path, so the progress overlay
                        // is always hidden and later refreshes are allowed again.
                        mProgressControls.HideProgress();
                        mbIsUpdating = false;
                    }
                });
        }

        void UpdateTaskList(List<PlasticTask> tasks, List<string> markAsOpenTasks)
        {
            // Rebuilds the list from scratch, and each reloaded task keeps its mark-as-open flag
            // by id. For example, with panels A (marked) and B, a reload that returns A and B
            // marks only A.
            CleanTasks();

            foreach (PlasticTask task in tasks)
                CreateTaskPanel(task, markAsOpenTasks.Contains(task.Id));
        }

        void AddTaskList(List<PlasticTask> tasks, bool markAsOpenTask)
        {
            List<string> currentTaskIds = GetTaskIds();

            foreach (PlasticTask task in tasks)
            {
                // Skips tasks that are already listed. For example, with A shown, adding A and C
                // creates a panel only for C, and A keeps its existing flag.
                if (currentTaskIds.Contains(task.Id))
                    continue;

                CreateTaskPanel(task, markAsOpenTask);
            }
        }

        void CreateTaskPanel(PlasticTask task, bool markAsOpenTask)
        {
            LinkedTaskPanel taskPanel = new LinkedTaskPanel(
                task, markAsOpenTask, this);
            mTasksTable.Children.Add(taskPanel);
        }

        List<PlasticTask> GetTasks()
        {
            // Capacity is the panel count, since exactly one task is taken from each panel.
            List<PlasticTask> result = new List<PlasticTask>(
                mTasksTable.Children.Count);

            foreach (Control control in mTasksTable.Children)
            {
                LinkedTaskPanel panel = (LinkedTaskPanel)control;
                result.Add(panel.Task);
            }

            return result;
        }

        List<string> GetTaskIds()
        {
            List<string> result = new List<string>();

            foreach (PlasticTask task in GetTasks())
                result.Add(task.Id);

            return result;
        }

        List<string> GetMarkAsOpenTasks()
        {
            List<string> result = new List<string>();

            foreach (Control control in mTasksTable.Children)
            {
                LinkedTaskPanel panel = (LinkedTaskPanel)control;

                if (!panel.IsMarkAsOpen)
                    continue;

                result.Add(panel.Task.Id);
            }

            return result;
        }

        void BuildComponents(NotifyStatusBar notifyStatusBar, Action onCloseAction)
        {
            // The header and button rows take their natural height, and the scrolling task list
            // takes the remaining space.
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));

            mHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.DetailsTasksTitle),
                onCloseAction, null, null, true);

            Panel buttonsArea = CreateButtonsArea();

            mTasksTable = new StackPanel();
            mTasksTable.Margin = new Thickness(14, 0);

            ScrollViewer scrollViewer = new ScrollViewer();
            scrollViewer.Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.ContextPanelBackground);

            scrollViewer.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            scrollViewer.Content = mTasksTable;

            Border scrollerBorder = Borders.CreateBorder(scrollViewer,
                new Thickness(0, 1, 0, 0));

            // The overlay wraps the bordered scroller, so progress is drawn over the task list.
            OverlayProgressControl overlayProgressControl = new OverlayProgressControl(
                scrollerBorder);

            Grid.SetRow(mHeader, 0);
            Grid.SetRow(buttonsArea, 1);
            Grid.SetRow(overlayProgressControl, 2);

            Children.Add(mHeader);
            Children.Add(buttonsArea);
            Children.Add(overlayProgressControl);

            // Built last because it needs the buttons assigned in CreateButtonsArea and the task
            // table; any earlier, those fields would still be null.
            mProgressControls = new ProgressControlsForViews(
                notifyStatusBar, overlayProgressControl, new Control[]
                {
                    mRefreshButton, mAddTaskButton, mTasksTable
                });
        }

        Panel CreateButtonsArea()
        {
            DockPanel result = new DockPanel();
            result.LastChildFill = false;
            result.Margin = new Thickness(5);

            // The tooltip appends the display text of the refresh shortcut, in parentheses, after
            // the localized label.
            mRefreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.IconRefresh),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.PendingChangesRefreshBtnTooltip)
                + " (" +
                PlasticAvalonia.Ui.GetPlasticShortcut.ForRefresh().ToDisplayString() +
                ")",
                18);
            mRefreshButton.Margin = new Thickness(0, 0, 5, 0);
            mEventExceptionsCatcher.SetClickEvent(mRefreshButton,
                RefreshButton_Click);

            mAddTaskButton = Buttons.CreateButton("+");
            mAddTaskButton.FontSize = 30;
            mAddTaskButton.FontWeight = FontWeight.ExtraLight;
            mAddTaskButton.Height = 32;
            mAddTaskButton.Padding = new Thickness(8, -5, 8, 6);
            ToolTip.SetTip(mAddTaskButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.AddNewTask));
            mEventExceptionsCatcher.SetClickEvent(mAddTaskButton,
                AddTaskButton_Click);

            DockPanel.SetDock(mRefreshButton, Dock.Left);
            // With LastChildFill off, refresh stays at the left edge and add at the right edge,
            // with empty space between them.
            DockPanel.SetDock(mAddTaskButton, Dock.Right);

            result.Children.Add(mRefreshButton);
            result.Children.Add(mAddTaskButton);
            return result;
        }

        Button mRefreshButton;
        Button mAddTaskButton;
        StackPanel mTasksTable;

        IProgressControls mProgressControls;
        DetailsViewHeader mHeader;
        /// <summary>
        /// Set by FillView for the duration of a reload; see the guard at the start of FillView.
        /// </summary>
        bool mbIsUpdating = false;
        readonly PlasticWindow mPlasticWindow;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
