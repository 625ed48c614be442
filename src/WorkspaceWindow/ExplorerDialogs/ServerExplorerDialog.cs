/*
 * Shows a modal list of server names, lets the user pick one and returns it resolved through the
 * Plastic API, or null on cancel or error. The constructor builds the controls first, then turns
 * each server into its display string and fills the table using the current filter text. Ok is
 * enabled only while a row is selected, and a double tap accepts under the same condition. Dispose
 * detaches each handler the builder attached before disposing the table and the filter entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using Codice.Client.Common;
using Codice.Client.Common.Threading;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    internal class ServerExplorerDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// These fields are assigned in BuildComponents rather than in the constructor, so they are
        /// not readonly.
        /// </summary>
        private FilterEntry mFilterEntry;
        private PlasticTable<string> mServersTable;
        private Button mOkButton;
        private Button mCancelButton;

        private const int SERVERS_TABLE_HEIGHT = 200;
        private const int DIALOG_WIDTH = 650;

        /// <summary>
        /// Every handler is attached through this catcher and removed through it in Dispose.
        /// </summary>
        private readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = 
            new AppUiFramework.Exceptions.EventExceptionsCatcher();

        internal static async Task<string> AskForServer(
            List<string> servers,
            Window window)
        {
            try
            {
                using (ServerExplorerDialog dialog = 
                    new ServerExplorerDialog(servers))
                {
                    DialogResult dialogResult = 
                        await dialog.ShowDialog<AppUiFramework.DialogResult>(window);

                    if (dialogResult != DialogResult.Ok)
                        return null;

                    // The table holds display strings, so the selected row is resolved back into a
                    // server before it is returned.
                    return PlasticGui.Plastic.API.ResolveServerFromUserInput(
                        dialog.mServersTable.GetSelectedRow());
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        ServerExplorerDialog(List<string> servers)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.ServerSelection);
            Width = DIALOG_WIDTH;

            // Must run before the fill below, because it creates mServersTable and mFilterEntry.
            BuildComponents();

            // Each raw entry in servers is mapped through ResolveServer.ToDisplayString, and the
            // table shows only those display strings.
            List<string> displayNames = servers.ConvertAll(
                input => ResolveServer.ToDisplayString(input)); 

            // Fills the table with the display names, applying whatever text the filter entry
            // currently holds.
            mServersTable.FillEntriesAndSelectRows(displayNames, null,
                mFilterEntry.GetText());
        }

        /// <summary>
        /// Removes the four handlers BuildComponents attached, then disposes the table and the
        /// filter entry.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);

            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mServersTable.Table, ServersTable_DoubleTapped);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mServersTable.Table.RowSelection, Selection_SelectionChanged);

            mServersTable.Dispose();
            mFilterEntry.Dispose();
        }

        internal TreeDataGrid Table { get { return mServersTable.Table; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        void OkButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        void ServersTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mServersTable.Table, OnServersTableDoubleTapped, args);
        }

        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            // Ok follows the selection; OnServersTableDoubleTapped and AskForServer rely on this
            // rule.
            mOkButton.IsEnabled = mServersTable.HasSelectedRows();
        }

        void OnServersTableDoubleTapped()
        {
            // A double tap accepts the dialog only while a row is selected.
            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.ServerSelection));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.ServerSelectionExplanation));

            // The columns, renderer, comparers and filter all come from ServersTableDefinition.
            // The arguments are evaluated left to right, so BuildColumns runs before
            // BuildFilterFunction, which needs the column names it stores.
            mServersTable = new PlasticTable<string>(
                ServersTableDefinition.BuildColumns(),
                ServersTableDefinition.BuildCellRenderFunction(),
                ServersTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<string>.Default,
                ServersTableDefinition.BuildColumnComparers(),
                ServersTableDefinition.BuildFilterFunction(),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.ServerAddressHeader),
                true,
                ServersTableDefinition.EXPLORER_NAME,
                new Thickness(1),
                null);

            // Fixes the list at 200 units high.
            mServersTable.Table.Height = SERVERS_TABLE_HEIGHT;

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mServersTable.Table, ServersTable_DoubleTapped);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mServersTable.Table.RowSelection, Selection_SelectionChanged);

            // Created after the table because it binds to it; AddComponents then places it above
            // the table.
            mFilterEntry = new FilterEntry(mServersTable, this);
            AddComponents(mFilterEntry, mServersTable.Table);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // Disabled until a row is selected. Enter triggers Ok through IsDefault, and Escape
            // triggers Cancel through IsCancel.
            mOkButton.IsEnabled = false;
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(
                mOkButton,
                mCancelButton);
        }
    }
}
