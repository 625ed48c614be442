/*
 * Fetches the user's pending tasks from an issue tracker extension on a background thread and
 * fills a two-column table, with ID and title, narrowed by the filter entry. FillTable shows
 * progress in the supplied validation area and runs the fetch through a thread waiter. When the
 * fetch ends, it shows either the error or the filled table. Changes to the single-row selection
 * are passed to the listener. Callers read the chosen task and the mark-as-open check box
 * afterwards. Dispose detaches the selection handler and disposes the filter entry and the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;

using Codice.Client.Common.Threading;
using Codice.Client.IssueTracker;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;

using PlasticAvalonia.Ui;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.IssueTrackers
{
    /// <summary>
    /// The pending tasks of the user in the issue tracker, loaded in the background, with a filter
    /// box and the choice to mark the chosen task as open.
    /// </summary>
    internal class TasksTable : DockPanel, IDisposable
    {
        internal TreeDataGrid List { get { return mTable.Table; } }
        internal FilterEntry FilterField { get { return mFilterEntry; } }

        internal TasksTable(
            IPlasticIssueTrackerExtension extension,
            string user,
            ValidationArea validationArea,
            Control controlToEnableSelectionDidChange,
            ITaskSelectionChangesListener listener,
            bool bMarkAsOpenByDefault)
        {
            mExtension = extension;
            mUser = user;
            mListener = listener;

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label, controlToEnableSelectionDidChange);

            BuildComponents(bMarkAsOpenByDefault);
        }

        internal void FillTable()
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.TaskLoadingMessage));

            // This local is written by the background delegate and read by the completion
            // delegate, which runs after the fetch.
            List<PlasticTask> tasks = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    tasks = mExtension.GetPendingTasks(mUser);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Progress is hidden first so it disappears on both the error path and the
                    // success path.
                    mProgressControls.HideProgress();

                    // On failure the message goes to the validation area and the table keeps its
                    // earlier rows, because tasks is never filled.
                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    // The current filter text is passed along, so the new rows match whatever the
                    // user already typed in the filter box.
                    mTable.FillEntriesAndSelectRows(tasks, null, mFilterEntry.GetText());
                });
        }

        internal PlasticTask GetSelectedTask()
        {
            return mTable.GetSelectedRow();
        }

        internal bool IsOpenTaskInIssueTrackerChecked()
        {
            // IsChecked is a nullable bool. Comparing it with true counts both unchecked and the
            // indeterminate null as false.
            return mMarkAsOpenCheckBox.IsChecked == true;
        }

        internal void FocusTable()
        {
            mTable.Table.Focus();
        }

        public void Dispose()
        {
            mTable.Table.RowSelection.SelectionChanged -= RowSelection_SelectionChanged;
            mFilterEntry.Dispose();
            mTable.Dispose();
        }

        void RowSelection_SelectionChanged(object sender, EventArgs e)
        {
            mListener.TasksSelectionDidChange();
        }

        void BuildComponents(bool bMarkAsOpenByDefault)
        {
            string idColumn = PlasticLocalization.GetString(PlasticLocalization.Name.TaskID);
            string titleColumn = PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleName);
            string[] columns = { idColumn, titleColumn };

            // The cell lambda shows Id for the ID column and Title for every other column. The
            // third lambda joins ID and title into one string per task, so task 42 titled Fix
            // crash gives "42 Fix crash". The ID column gets the fixed ID_WIDTH, and the title
            // column is given 0.
            mTable = new PlasticTable<PlasticTask>(
                columns.Select(c => new PlasticTableColumn(
                    c, c == idColumn ? ID_WIDTH : 0, new[] { PlasticTableColumn.Render.Normal })).ToArray(),
                (column, task) => new PlasticTableCell(column == idColumn ? task.Id : task.Title),
                task => task.Id + " " + task.Title,
                EqualityComparer<PlasticTask>.Default,
                null,
                null,
                0,
                idColumn,
                false,
                "TasksTable",
                new Thickness(1));
            mTable.Table.Height = TABLE_HEIGHT;
            // Only one task can be selected at a time, which matches GetSelectedTask returning a
            // single task.
            mTable.Table.RowSelection.SingleSelect = true;
            mTable.Table.RowSelection.SelectionChanged += RowSelection_SelectionChanged;

            mFilterEntry = new FilterEntry(mTable, this);

            mMarkAsOpenCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.TaskStatusChangeLabel));
            mMarkAsOpenCheckBox.IsChecked = bMarkAsOpenByDefault;

            // The filter docks at the top and the check box at the bottom. The table is added
            // last, so it takes the space between them.
            SetDock(mFilterEntry, Dock.Top);
            SetDock(mMarkAsOpenCheckBox, Dock.Bottom);
            Children.Add(mFilterEntry);
            Children.Add(mMarkAsOpenCheckBox);
            Children.Add(mTable.Table);
        }

        PlasticTable<PlasticTask> mTable;
        FilterEntry mFilterEntry;
        CheckBox mMarkAsOpenCheckBox;

        readonly IPlasticIssueTrackerExtension mExtension;
        readonly string mUser;
        readonly ITaskSelectionChangesListener mListener;
        readonly ProgressControlsForDialogs mProgressControls;

        /// <summary>
        /// These are sizes in device-independent pixels, for the ID column width and the fixed
        /// table height.
        /// </summary>
        const double ID_WIDTH = 100;
        const double TABLE_HEIGHT = 200;
    }
}
