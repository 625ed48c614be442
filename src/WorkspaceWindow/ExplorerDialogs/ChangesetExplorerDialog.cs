/*
 * Shows a modal picker that lists the changesets a query returns and hands the chosen one back to
 * the caller. AskForChangesetAsync builds the dialog, awaits it, and reads the table's selected
 * row only when it closed with OK. The constructor wires the controls, loads the starting query
 * and runs the first fill. Refresh reruns the query through FillChangesetsView, which fills the
 * table and reports progress in the validation area, and this dialog supplies the filter and query
 * text through its interface members. OK, and with it a double-tap, works only while a row is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;

using PlasticAvalonia.Ui;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    internal class ChangesetExplorerDialog :
        PlasticDialog,
        IRefreshableView,
        IGetFilterText,
        IGetQueryText,
        IDisposable
    {
        internal TreeDataGrid Table => mChangesetsTable.Table;

        internal Button RefreshButton => mRefreshButton;
        internal Button OkButton => mOkButton;
        internal Button CancelButton => mCancelButton;
        internal Button AdvancedButton => mAdvancedButton;

        internal QueryPanel QueryArea => mQueryArea;

        internal static async Task<ChangesetInfo> AskForChangesetAsync(
            Window window,
            WorkspaceInfo wkInfo,
            GuiHelpEvents guiHelpEvents)
        {
            // A null repository makes InitializeQueryArea load the default query instead of one
            // scoped to a given repository.
            return await AskForChangesetAsync(window, wkInfo, null, guiHelpEvents);
        }

        internal static async Task<ChangesetInfo> AskForChangesetAsync(
            Window window,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            GuiHelpEvents guiHelpEvents)
        {
            // Any exception from building, showing or reading the dialog goes to ExceptionsHandler
            // and becomes a null result, the same value the caller gets on cancel.
            try
            {
                using (var dialog = new ChangesetExplorerDialog(wkInfo, repSpec, guiHelpEvents))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // Any result other than OK, such as Cancel, yields null without looking at the
                    // table.
                    if (dialogResult != DialogResult.OK)
                        return null;

                    // The row is read inside the using block, before Dispose releases the table;
                    // rows are held as object, so a row of another type would throw
                    // InvalidCastException, which the catch turns into null.
                    return (ChangesetInfo)dialog.mChangesetsTable.GetSelectedRow();
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Every handler is attached through this catcher, and Dispose detaches each one through it
        /// with the same method, so a new handler needs a matching Unset call in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// BuildComponents must run before InitializeQueryArea and Refresh, because it creates
        /// mQueryArea, the table and the progress controls that they use.
        /// </summary>
        ChangesetExplorerDialog(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            GuiHelpEvents guiHelpEvents)
        {
            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetExplorerDialogTitle);
            Width = DIALOG_WIDTH;

            // The dialog is passed twice so the view can reach it through the interfaces it
            // implements, such as the filter and query text getters.
            mFillChangesetsView = new FillChangesetsView(
                wkInfo,
                GuiHelp.ForPlastic(),
                guiHelpEvents,
                this,
                this,
                null, null);

            BuildComponents(wkInfo, mFillChangesetsView);

            InitializeQueryArea(repSpec);

            Refresh();
        }

        /// <summary>
        /// Runs when AskForChangesetAsync leaves its using block, after the dialog has closed and
        /// the selected row has been read. Handlers are removed before the filter entry and table
        /// are disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mChangesetsTable.Table,
                ChangesetsTable_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mChangesetsTable.Table.RowSelection,
                Selection_SelectionChanged);

            mFilterEntry.Dispose();
            mChangesetsTable.Dispose();
        }

        string IGetFilterText.Get()
        {
            return mFilterEntry.GetText();
        }

        void IGetFilterText.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        string IGetQueryText.Get()
        {
            return mQueryArea.QueryValue;
        }

        /// <summary>
        /// OK starts disabled in BuildComponents and is enabled here only while the table has a
        /// selected row, so OK can never return with nothing selected.
        /// </summary>
        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            mOkButton.IsEnabled = mChangesetsTable.HasSelectedRows();
        }

        void OkButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.OK);
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        void AdvancedButton_Click(object sender, EventArgs e)
        {
            mQueryArea.ChangeVisibility();
        }

        void ChangesetsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mChangesetsTable.Table,
                OnChangesetsTableDoubleTapped,
                args);
        }

        void OnChangesetsTableDoubleTapped()
        {
            // Reusing OK's enabled state means a double-tap closes the dialog only when a row is
            // selected, the same rule the button follows.
            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        /// <summary>
        /// The query is updated from the panel before FillView, which is given mQueryArea, so the
        /// fill runs against the current query text.
        /// </summary>
        public void Refresh()
        {
            mQueryArea.UpdateQuery();
            mFillChangesetsView.FillView(
                mChangesetsTable,
                mProgressControls,
                null,
                null,
                mQueryArea,
                null);
        }

        void InitializeQueryArea(
            RepositorySpec repSpec)
        {
            // With no repository, the stored history and the panel's default query are used.
            if (repSpec == null)
            {
                mQueryArea.ReloadQueryHistory();
                mQueryArea.LoadDefaultQuery();

                return;
            }

            // For a repository whose ToDisplayString returns "demo", the query is "find changeset
            // on repository 'demo'", and it is used both to reload the history and as the loaded
            // query.
            string queryName =
                $"find changeset on repository '{repSpec.ToDisplayString()}'";

            mQueryArea.ReloadQueryHistory(queryName);
            mQueryArea.LoadQuery(queryName);
        }

        /// <summary>
        /// CreateButtonsArea, called as an argument to AddComponents, creates the refresh and
        /// advanced buttons and the filter entry. mProgressControls at the end references those
        /// buttons, so it must stay after that call.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            FillChangesetsView fillChangesetsView)
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetExplorerDialogTitle));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetExplorerDialogMessage));

            mQueryArea = new QueryPanel(
                wkInfo,
                this,
                ViewType.ChangesetView,
                "find changeset");

            mChangesetsTable = new PlasticTable<object>(
                QueryViewTableDefinition.BuildColumns(ViewType.ChangesetView),
                QueryViewTableDefinition.BuildCellRenderFunction(
                    fillChangesetsView,
                    PlasticImages.Name.Csets16,
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn)),
                QueryViewTableDefinition.BuildSearchValueFunction(
                    fillChangesetsView,
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn)),
                EqualityComparer<object>.Default,
                QueryViewTableDefinition.BuildColumnComparers(
                    ViewType.ChangesetView, fillChangesetsView),
                QueryViewTableDefinition.BuildFilterFunction(fillChangesetsView),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                true,
                "ChangesetsExplorerTable",
                new Thickness(1));

            mChangesetsTable.Table.Height = CHANGESETS_TABLE_HEIGHT;

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mChangesetsTable.Table,
                ChangesetsTable_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mChangesetsTable.Table.RowSelection,
                Selection_SelectionChanged);

            AddComponents(CreateButtonsArea(mChangesetsTable), mQueryArea, mChangesetsTable.Table);

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);
            // IsDefault lets Enter trigger OK once it is enabled, and IsCancel on the Cancel
            // button lets Escape trigger Cancel.
            mOkButton.IsEnabled = false;
            mOkButton.IsDefault = true;

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);

            // Combines the validation area's progress bar and label with the refresh and advanced
            // buttons, the query panel and the table; FillView receives this in Refresh.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mRefreshButton, mAdvancedButton, mQueryArea, mChangesetsTable.Table });
        }

        Panel CreateButtonsArea(IFilterableTable filterableTable)
        {
            // LastChildFill is off so the filter entry, added last, docks right at its own width
            // instead of stretching across the space left by the two left-docked buttons.
            DockPanel panel = new DockPanel
            {
                LastChildFill = false,
            };

            mFilterEntry = new FilterEntry(
                filterableTable,
                this);

            mRefreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ReloadEnabled),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton),
                18);

            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            mAdvancedButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedButton));
            // The left margin of 5 separates this button from the refresh button, which docks left
            // before it.
            mAdvancedButton.Margin = new Thickness(5, 0, 0, 0);

            mEventExceptionsCatcher.SetClickEvent(mAdvancedButton, AdvancedButton_Click);

            // Left-docked children stack in the order they are added, so Refresh sits at the far
            // left and Advanced just after it.
            DockPanel.SetDock(mRefreshButton, Dock.Left);
            DockPanel.SetDock(mAdvancedButton, Dock.Left);
            DockPanel.SetDock(mFilterEntry, Dock.Right);

            panel.Children.Add(mRefreshButton);
            panel.Children.Add(mAdvancedButton);
            panel.Children.Add(mFilterEntry);
            return panel;
        }

        ProgressControlsForDialogs mProgressControls;
        PlasticTable<object> mChangesetsTable;
        FilterEntry mFilterEntry;
        Button mRefreshButton;
        Button mOkButton;
        Button mCancelButton;
        Button mAdvancedButton;
        QueryPanel mQueryArea;

        readonly FillChangesetsView mFillChangesetsView;

        /// <summary>
        /// Sizes in device-independent pixels for the dialog width and the fixed table height.
        /// </summary>
        const int DIALOG_WIDTH = 800;
        const int CHANGESETS_TABLE_HEIGHT = 300;
    }
}
