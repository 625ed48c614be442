/*
 * Shows a modal dialog that lists per-item workspace errors. A one-column table of paths sits on
 * the left, a splitter in the middle and a read-only text box on the right that shows the selected
 * error. ShowAsync creates, shows, awaits and disposes the dialog. The constructor copies the
 * errors, builds every control and then calls Refresh. Refresh fills the table and selects the
 * first row, and that selection change writes the details into the text box. Handlers are attached
 * through one EventExceptionsCatcher, and Dispose detaches the same handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Interactivity;

using log4net;
using PlasticGui;

using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.DataGrid.Table;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class ErrorReportDialog : PlasticDialog, IDisposable
    {
        private PlasticTable<ItemError> mErrorsTable;
        private TextBox mProblemTextBox;
        private Button mCloseButton;

        private readonly ObservableCollection<ItemError> mErrorLines;
        private readonly WorkspaceInfo mWkInfo;

        /// <summary>
        /// Every event handler in this dialog is registered through this catcher so that Dispose
        /// can unregister exactly the same pairs.
        /// </summary>
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        private const int DIALOG_WIDTH = 835;
        private const int TABLE_HEIGHT = 210;

        /// <summary>
        /// Returns true only when the dialog closes with DialogResult.OK. The Close button closes
        /// with Cancel, so closing that way returns false.
        /// </summary>
        internal static async Task<bool> ShowAsync(
            Window window,
            WorkspaceInfo wkInfo,
            List<ItemError> errors,
            string title,
            string explanation)
        {
            try
            {
                // The using block disposes the dialog after it closes, which unhooks its handlers
                // and disposes the table.
                using (var dialog = new ErrorReportDialog(wkInfo, errors, title, explanation))
                {
                    DialogResult result = await dialog.ShowDialog<DialogResult>(window);
                    return result == DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while the dialog is built, is passed to the
                // shared handler and reported as false.
                ExceptionsHandler.HandleException(ex);
                return false;
            }
        }

        internal TreeDataGrid Table => mErrorsTable.Table;
        internal Button CloseButton => mCloseButton;

        private ErrorReportDialog(
            WorkspaceInfo wkInfo,
            List<ItemError> errors,
            string title,
            string explanation)
        {
            mWkInfo = wkInfo;
            // Copies the incoming list. Later changes to the caller's list do not reach the table.
            mErrorLines = new ObservableCollection<ItemError>(errors);

            Title = title;
            Width = DIALOG_WIDTH;

            // Must run before Refresh, because Refresh relies on mErrorsTable and mProblemTextBox,
            // which are created here.
            BuildComponents(title, explanation);

            Refresh();
        }

        void IDisposable.Dispose()
        {
            // Assumes that BuildComponents has run, since it reads the table and the button
            // created there.
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mErrorsTable.Table.RowSelection, Selection_SelectionChanged);

            mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Click);

            mErrorsTable.Dispose();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        private void Selection_SelectionChanged(
            object sender,
            TreeSelectionModelSelectionChangedEventArgs e)
        {
            // Null when no row is selected. In that case the text box keeps its previous contents.
            ItemError rowSelected = mErrorsTable.GetSelectedRow();

            if (rowSelected == null)
                return;

            // Writes the path, an empty line, and then the severity and the error message
            // separated by a colon.
            mProblemTextBox.Text = string.Format(
                "{0}{1}{1}{2}: {3}",
                rowSelected.Path,
                Environment.NewLine,
                ReportSeverity.Error,
                rowSelected.Error.Message);
        }

        private void Refresh()
        {
            ((IPlasticTable<ItemError>)mErrorsTable).FillEntriesAndSelectRows(mErrorLines, null, null);

            // Runs after the table is filled, because selecting row 0 needs rows to exist.
            SelectFirstProblem();
        }

        private void SelectFirstProblem()
        {
            // With an empty error list nothing is selected, and the text box stays empty.
            if (mErrorsTable.Table.Rows.Count == 0)
                return;

            // Clears the text before selecting, so the selection handler writes fresh details for
            // row 0.
            mProblemTextBox.Text = string.Empty;

            mErrorsTable.Table.RowSelection.Select(0);
        }

        private void BuildComponents(string title, string explanation)
        {
            SetTitle(title);

            TextBlock txtExplanation =
                AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(explanation);

            Grid panelLines = CreateReportLinesArea();

            AddComponents(txtExplanation, panelLines);

            // Placed in the left part of the buttons area. Nothing in this dialog writes to it.
            ValidationArea validationArea = new ValidationArea();

            mCloseButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonClose));

            // As the cancel button it also responds to Escape.
            mCloseButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click);

            AddLeftPanelInButtonsArea(validationArea);

            // Only the close button is passed. The other two slots are null.
            AddButtons(null, mCloseButton, null);
        }

        /// <summary>
        /// Lays out three columns: the table, an auto-sized splitter and the problem text box. Both
        /// outer columns keep at least 75 units, so the splitter cannot collapse either one.
        /// </summary>
        Grid CreateReportLinesArea()
        {
            Grid panelLines = new Grid();

            ColumnDefinition tableColumn = new ColumnDefinition();
            tableColumn.MinWidth = 75;
            ColumnDefinition splitterColumn = new ColumnDefinition();
            ColumnDefinition textBoxColumn = new ColumnDefinition();
            textBoxColumn.MinWidth = 75;
            splitterColumn.Width = Avalonia.Controls.GridLength.Auto;
            panelLines.ColumnDefinitions.Add(tableColumn);
            panelLines.ColumnDefinitions.Add(splitterColumn);
            panelLines.ColumnDefinitions.Add(textBoxColumn);

            PlasticTable<ItemError> reportTable = CreateReportTable();
            GridSplitter lineErrorsSplitter =
                AppUiFramework.ControlBuilder.Splitters.CreateVerticalSplitter();

            Control problemPanel = CreateProblemPanel();

            Grid.SetColumn(reportTable.Table, 0);
            Grid.SetColumn(lineErrorsSplitter, 1);
            Grid.SetColumn(problemPanel, 2);

            panelLines.Children.Add(reportTable.Table);
            panelLines.Children.Add(lineErrorsSplitter);
            panelLines.Children.Add(problemPanel);

            return panelLines;
        }

        PlasticTable<ItemError> CreateReportTable()
        {
            // The table border has no right edge and the problem panel border has no left edge.
            // Together they frame the area with a single line on each side.
            mErrorsTable = new PlasticTable<ItemError>(
                ErrorTableDefinition.BuildColumns(),
                ErrorTableDefinition.BuildCellRenderFunction(mWkInfo),
                ErrorTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<ItemError>.Default,
                ErrorTableDefinition.BuildColumnComparers(),
                ErrorTableDefinition.BuildFilterFunction(),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.InitialColumn),
                true,
                ErrorTableDefinition.NAME,
                new Avalonia.Thickness(1, 1, 0, 1));

            // Uses the same height as the problem text box so the two panes line up.
            mErrorsTable.Table.Height = TABLE_HEIGHT;

            // Registered here, before Refresh selects row 0, so the first selection already fills
            // the text box.
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mErrorsTable.Table.RowSelection, Selection_SelectionChanged);

            return mErrorsTable;
        }

        Control CreateProblemPanel()
        {
            // A multiline box with no border of its own. It is made read-only below, and the
            // surrounding Border draws its frame.
            mProblemTextBox = AppUiFramework.ControlBuilder.TextBoxes.CreateTextBoxMultiline(
                string.Empty);

            mProblemTextBox.BorderThickness = new Avalonia.Thickness(0);

            AppUiFramework.ControlBuilder.TextBoxes.AddSquareCornersClass(mProblemTextBox);

            mProblemTextBox.Height = TABLE_HEIGHT;
            mProblemTextBox.IsReadOnly = true;

            DockPanel panel = new DockPanel();
            panel.Children.Add(mProblemTextBox);

            return AppUiFramework.ControlBuilder.Borders.CreateBorder(
                panel, new Avalonia.Thickness(0, 1, 1, 1));
        }
    }
}
