/*
 * Shows a modal picker listing the labels a query returns and gives back the one the user picks.
 * AskForLabelAsync creates the dialog, awaits it, and reads the selected row only on an OK result.
 * The constructor builds the controls, loads the query and fills the table through FillLabelsView,
 * which reads the filter and query text back from this dialog. Selection drives whether OK and
 * double-tap can close the dialog, and Dispose undoes the event wiring made while building.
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

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    internal class LabelExplorerDialog :
        PlasticDialog,
        IRefreshableView,
        IGetQueryText,
        IGetFilterText,
        IDisposable
    {
        internal static async Task<MarkerInfo> AskForLabelAsync(
            Window window,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            GuiHelpEvents guiHelpEvents)
        {
            // An exception anywhere in creating, showing or reading the dialog is handed to
            // ExceptionsHandler and returns null, just as a cancel does.
            try
            {
                using (var dialog = new LabelExplorerDialog(wkInfo, repSpec, guiHelpEvents))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // Cancel, or any result other than OK, gives null without reading the table.
                    if (dialogResult != DialogResult.OK)
                        return null;

                    // Read before the using block disposes the dialog and its table; a row that is
                    // not a MarkerInfo would throw InvalidCastException, caught below as a null
                    // result.
                    return (MarkerInfo)dialog.mLabelsTable.GetSelectedRow();
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Each click, double-tap and selection handler goes through this catcher, and Dispose
        /// removes each through it with the same method, so handlers added later need a matching
        /// Unset call.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// BuildComponents comes first, since InitializeQueryArea uses mQueryArea and Refresh uses
        /// the table and progress controls it creates.
        /// </summary>
        LabelExplorerDialog(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            GuiHelpEvents guiHelpEvents)
        {
            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.LabelExplorerDialogTitle);
            Width = DIALOG_WIDTH;

            // The dialog is passed twice so the view can reach it through the interfaces it
            // implements, such as the query and filter text getters.
            mFillLabelsView = new FillLabelsView(
                wkInfo,
                GuiHelp.ForPlastic(),
                guiHelpEvents,
                this,
                this,
                null);

            BuildComponents(wkInfo, mFillLabelsView);

            InitializeQueryArea(repSpec);

            Refresh();
        }

        /// <summary>
        /// Called by the using block in AskForLabelAsync after the dialog has closed and the row
        /// has been read. It removes the handlers first, then disposes the filter entry and the
        /// table.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mLabelsTable.Table,
                LabelsTable_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mLabelsTable.Table.RowSelection,
                Selection_SelectionChanged);

            mFilterEntry.Dispose();
            mLabelsTable.Dispose();
        }

        string IGetQueryText.Get()
        {
            return mQueryArea.QueryValue;
        }

        string IGetFilterText.Get()
        {
            return mFilterEntry.GetText();
        }

        void IGetFilterText.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        /// <summary>
        /// UpdateQuery runs before FillView, which receives mQueryArea, so the fill uses the query
        /// as it is now.
        /// </summary>
        public void Refresh()
        {
            mQueryArea.UpdateQuery();
            mFillLabelsView.FillView(
                mLabelsTable,
                mProgressControls,
                null,
                null,
                mQueryArea,
                null);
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

        void LabelsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mLabelsTable.Table,
                OnLabelsTableDoubleTapped,
                args);
        }

        void OnLabelsTableDoubleTapped()
        {
            // A double-tap closes the dialog only when OK is enabled, that is, when a row is
            // selected.
            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            // OK starts disabled and follows the selection here, so an OK result always comes with
            // a selected row.
            mOkButton.IsEnabled = mLabelsTable.HasSelectedRows();
        }

        void InitializeQueryArea(
            RepositorySpec repSpec)
        {
            // Both branches reload the history and load the default query, so the initial query is
            // the same whether or not repSpec is null.
            if (repSpec == null)
            {
                mQueryArea.ReloadQueryHistory();
                mQueryArea.LoadDefaultQuery();
            }
            else
            {
                mQueryArea.ReloadQueryHistory();
                mQueryArea.LoadDefaultQuery();
            }
        }

        /// <summary>
        /// CreateButtonsArea runs as an argument to AddComponents and creates the refresh and
        /// advanced buttons and the filter entry. mProgressControls references those buttons at the
        /// end, so that step must stay last.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            FillLabelsView fillLabelsView)
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.LabelExplorerDialogTitle));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.LabelExplorerDialogMessage));

            mQueryArea = new QueryPanel(
                wkInfo,
                this,
                ViewType.LabelView,
                "find label");

            mLabelsTable = new PlasticTable<object>(
                QueryViewTableDefinition.BuildColumns(ViewType.LabelView),
                QueryViewTableDefinition.BuildCellRenderFunction(
                    fillLabelsView,
                    PlasticImages.Name.Label16,
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn)),
                QueryViewTableDefinition.BuildSearchValueFunction(
                    fillLabelsView,
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn)),
                EqualityComparer<object>.Default,
                QueryViewTableDefinition.BuildColumnComparers(
                    ViewType.LabelView,
                    fillLabelsView),
                QueryViewTableDefinition.BuildFilterFunction(fillLabelsView),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                true,
                "LabelsTable",
                new Thickness(1));

            mLabelsTable.Table.Height = LABELS_TABLE_HEIGHT;

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mLabelsTable.Table,
                LabelsTable_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mLabelsTable.Table.RowSelection,
                Selection_SelectionChanged);

            AddComponents(CreateButtonsArea(mLabelsTable), mQueryArea, mLabelsTable.Table);

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);
            // Disabled until Selection_SelectionChanged sees a row; IsDefault lets Enter press it
            // once enabled, and IsCancel on Cancel lets Escape press that button.
            mOkButton.IsEnabled = false;
            mOkButton.IsDefault = true;

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);

            // Groups the validation area's progress bar and label with the buttons, query panel
            // and table, and Refresh passes the group to FillView.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mRefreshButton, mAdvancedButton, mQueryArea, mLabelsTable.Table });
        }

        Panel CreateButtonsArea(IFilterableTable filterableTable)
        {
            // With LastChildFill off, the filter entry, added last, keeps its own width on the
            // right instead of filling the gap after the left-docked buttons.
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
            // The 5-unit left margin spaces this button from Refresh, which docks left before it.
            mAdvancedButton.Margin = new Thickness(5, 0, 0, 0);

            mEventExceptionsCatcher.SetClickEvent(mAdvancedButton, AdvancedButton_Click);

            // Left-docked children line up in add order, putting Refresh first and Advanced next
            // to it.
            DockPanel.SetDock(mRefreshButton, Dock.Left);
            DockPanel.SetDock(mAdvancedButton, Dock.Left);
            DockPanel.SetDock(mFilterEntry, Dock.Right);

            panel.Children.Add(mRefreshButton);
            panel.Children.Add(mAdvancedButton);
            panel.Children.Add(mFilterEntry);
            return panel;
        }

        ProgressControlsForDialogs mProgressControls;
        PlasticTable<object> mLabelsTable;
        FilterEntry mFilterEntry;
        Button mRefreshButton;
        Button mOkButton;
        Button mCancelButton;
        Button mAdvancedButton;
        QueryPanel mQueryArea;

        readonly FillLabelsView mFillLabelsView;

        /// <summary>
        /// Sizes in device-independent pixels for the dialog width and the fixed table height.
        /// </summary>
        const int DIALOG_WIDTH = 800;
        const int LABELS_TABLE_HEIGHT = 300;
    }
}
