/*
 * Runs a modal dialog in which the user picks a server and one of its repositories, and returns
 * the chosen RepositoryInfo. The constructor builds the controls and calls Refresh. Refresh
 * resolves the server from the dropdown text and asks KnownServersListOperations for the combined
 * server list. That list comes back through IKnownServersList.FillValues, which fills the dropdown
 * and then has FillRepositoriesTable load the table for the target server, using this dialog as
 * the filter-text source. The proposed server and the last selected server are one-shot fields
 * that GetTargetServerToSelect clears as it reads them. Every event handler is attached through
 * one EventExceptionsCatcher and detached again in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Interactivity;

using Codice.CM.Common;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticGui.WorkspaceWindow.Servers;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    internal class RepositoryExplorerDialog : PlasticDialog,
        IDisposable,
        KnownServersListOperations.IKnownServersList,
        FillRepositoriesTable.IGetFilterText
    {
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal DropDownTextBox ServerComboBox { get { return mServerDropDown; } }
        internal TreeDataGrid RepositoriesTable { get { return mRepositoriesTable.Table; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Uses the last used repository server from the GUI configuration as the proposed server.
        /// </summary>
        internal static async Task<RepositoryInfo> AskForRepositoryAsync(
            IPlasticWebRestApi restApi,
            Window window,
            IGuiMessage guiMessage)
        {
            return await AskForRepositoryAsync(
                restApi,
                window,
                guiMessage,
                PlasticGuiConfig.Get().Configuration.LastUsedRepServer);
        }

        /// <summary>
        /// Returns null when the dialog closes with anything but Ok, or when any exception is
        /// thrown, after passing it to ExceptionsHandler. The using block disposes the dialog,
        /// which detaches its handlers, once the result has been read.
        /// </summary>
        internal static async Task<RepositoryInfo> AskForRepositoryAsync(
            IPlasticWebRestApi restApi,
            Window window,
            IGuiMessage guiMessage,
            string proposedServer)
        {
            try
            {
                using (RepositoryExplorerDialog dialog = new RepositoryExplorerDialog(
                    restApi,
                    guiMessage,
                    proposedServer))
                {
                    DialogResult result = await dialog.ShowDialog<DialogResult>(window);

                    if (result != DialogResult.Ok)
                        return null;

                    // The row is read inside the using block, before Dispose disposes the table;
                    // Ok is only enabled while a row is selected.
                    return dialog.mRepositoriesTable.GetSelectedRow();
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Detaches the same six handlers that BuildComponents and CreateButtonsArea attached,
        /// using the same catcher, then disposes the table and the filter entry.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton,
                OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton,
                CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton,
                RefreshButton_Click);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mRepositoriesTable.Table,
                RepositoriesTable_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mRepositoriesTable.Table.RowSelection,
                Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetSelectedIndexChangedEvent(
                mServerDropDown, 
                ServerDropDown_SelectedIndexChanged);

            mRepositoriesTable.Dispose();
            mFilterEntry.Dispose();
        }

        /// <summary>
        /// Called back when GetCombinedServers has the server list. The target is computed once and
        /// given to both the dropdown and the table, so they show the same server. It must be
        /// computed only once because GetTargetServerToSelect clears the field it returns.
        /// </summary>
        void KnownServersListOperations.IKnownServersList.FillValues(List<string> values)
        {
            string targetServer = GetTargetServerToSelect();

            SetTargetServerItems(mServerDropDown, values, targetServer);

            mFillRepositoryTable.FillTable(
                mRepositoriesTable,
                null,
                mProgressControls,
                null,
                new FillRepositoriesTable.SaveLastUsedServer(true),
                mGuiMessage,
                null,
                null,
                this,
                targetServer,
                false,
                false,
                true);
        }

        /// <summary>
        /// FillRepositoriesTable receives this dialog as its IGetFilterText and reads the current
        /// filter text through this method.
        /// </summary>
        string FillRepositoriesTable.IGetFilterText.Get()
        {
            return mFilterEntry.GetText();
        }

        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();

        /// <summary>
        /// Private: only AskForRepositoryAsync creates the dialog. The Refresh at the end starts
        /// loading servers, so the dialog opens with a load already under way.
        /// </summary>
        RepositoryExplorerDialog(
            IPlasticWebRestApi restApi,
            IGuiMessage guiMessage,
            string proposedServer)
        {
            mRestApi = restApi;
            mGuiMessage = guiMessage;
            mProposedServer = proposedServer;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.WhereIsRepository);
            Width = DIALOG_WIDTH;

            mFillRepositoryTable = new FillRepositoriesTable(
                new LocalRepositoriesProvider());

            BuildComponents();

            Refresh();
        }

        void ServerDropDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Set while SetTargetServerItems fills the dropdown for the first time, so filling the
            // list does not start another Refresh and another fill.
            if (mbIsSelectionEventDisabled)
                return;

            Refresh();
        }

        void RefreshButton_Click(object sender, EventArgs args)
        {
            Refresh();
        }

        void RepositoriesTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mRepositoriesTable.Table,
                OnRepositoriesTableDoubleTapped,
                args);
        }

        void Selection_SelectionChanged(object sender, EventArgs args)
        {
            // Ok follows the table selection: it is enabled with a selected row and disabled
            // without one.
            mOkButton.IsEnabled = mRepositoriesTable.HasSelectedRows();
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void OnRepositoriesTableDoubleTapped()
        {
            // A double tap accepts the dialog only when a row is selected, the same rule that
            // governs Ok.
            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        /// <summary>
        /// Converts the servers and the target to display strings so the target matches an item's
        /// text. The first fill, into an empty dropdown, is guarded by mbIsSelectionEventDisabled.
        /// Later fills detach the selection handler instead.
        /// </summary>
        void SetTargetServerItems(
            DropDownTextBox serverDropDown,
            List<string> values,
            string serverToSelect)
        {
            List<string> resolvedValues = values.ConvertAll(value =>
                ResolveServer.ToDisplayString(value));
            string resolvedServerToSelect = ResolveServer.ToDisplayString(serverToSelect);

            if (serverDropDown.DropDown.ItemCount == 0)
            {
                mbIsSelectionEventDisabled = true;

                serverDropDown.FillItemsAndSelectAsync(
                    resolvedValues.ToArray(),
                    resolvedServerToSelect);

                mbIsSelectionEventDisabled = false;
                return;
            }

            // Later fills run after a 50 ms delay with ServerDropDown_SelectedIndexChanged
            // detached, so selecting the target does not trigger Refresh again.
            DelayedActionRunner runner = new DelayedActionRunner(50, () =>
            {
                mEventExceptionsCatcher.UnsetSelectedIndexChangedEvent(
                    serverDropDown,
                    ServerDropDown_SelectedIndexChanged);

                serverDropDown.FillItemsAndSelectAsync(
                    resolvedValues.ToArray(),
                    resolvedServerToSelect);

                mEventExceptionsCatcher.SetSelectedIndexChangedEvent(
                    serverDropDown,
                    ServerDropDown_SelectedIndexChanged);
            });

            runner.Run();
        }

        void Refresh()
        {
            // Stores the resolved server before the request, so FillValues can select it again
            // when the list arrives.
            mSelectedServer = Plastic.API.ResolveServerFromUserInput(
                GetSelectedServer(mServerDropDown));

            // The proposed and selected servers are passed as extras so they appear in the list
            // even when they are not among the known servers.
            KnownServersListOperations.GetCombinedServers(
                true,
                GetExtraServers(mProposedServer, mSelectedServer),
                mProgressControls,
                this,
                mRestApi,
                CmConnection.Get().GetProfileManager());
        }

        /// <summary>
        /// The proposed server wins once and is then cleared, so later refreshes follow the user's
        /// choice. Example: proposed "p" and default "d". The first FillValues selects "p" and
        /// leaves "d" stored. After the user picks "b", Refresh stores "b" and the next FillValues
        /// selects "b". A second call without a Refresh in between returns null.
        /// </summary>
        string GetTargetServerToSelect()
        {
            string targetServer = null;

            if (!string.IsNullOrEmpty(mProposedServer))
            {
                targetServer = mProposedServer;
                mProposedServer = null;
                return targetServer;
            }

            if (!string.IsNullOrEmpty(mSelectedServer))
            {
                targetServer = mSelectedServer;
                mSelectedServer = null;
                return targetServer;
            }

            return null;
        }

        /// <summary>
        /// Gives zero, one or two entries and skips null or empty values. Equal values are not
        /// removed here.
        /// </summary>
        static List<string> GetExtraServers(string proposedServer, string selectedServer)
        {
            List<string> result = new List<string>();

            if (!string.IsNullOrEmpty(proposedServer))
                result.Add(proposedServer);

            if (!string.IsNullOrEmpty(selectedServer))
                result.Add(selectedServer);

            return result;
        }

        static string GetSelectedServer(DropDownTextBox entry)
        {
            // With empty text, falls back to the configured default server in lowercase, or to an
            // empty string when the client is not configured.
            if (!string.IsNullOrEmpty(entry.Text))
                return entry.Text;

            return ClientConfig.IsConfigured() ?
                ClientConfig.Get().GetDefaultServer().ToLowerInvariant() :
                string.Empty;
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.WhereIsRepository));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.SelectRepositoryDialogExplanation));

            mRepositoriesTable = new PlasticTable<RepositoryInfo>(
                RepositoriesTableDefinition.BuildColumns(),
                RepositoriesTableDefinition.BuildCellRenderFunction(),
                RepositoriesTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<RepositoryInfo>.Default,
                RepositoriesTableDefinition.BuildColumnComparers(),
                RepositoriesTableDefinition.BuildFilterFunction(),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.WarningNoElementsToShow),
                true,
                "RepositoriesExplorerTable",
                new Thickness(1),
                null);

            mRepositoriesTable.Table.Height = REPOSITORIES_TABLE_HEIGHT;

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mRepositoriesTable.Table,
                RepositoriesTable_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mRepositoriesTable.Table.RowSelection,
                Selection_SelectionChanged);

            // CreateButtonsArea runs here and creates mRefreshButton, mServerDropDown and
            // mFilterEntry, which the progress controls below depend on.
            AddComponents(
                CreateButtonsArea(mRepositoriesTable),
                mRepositoriesTable.Table);

            var validationArea = new PlasticAvalonia.Ui.ValidationArea();

            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));

            // Disabled until Selection_SelectionChanged sees a selected row.
            mOkButton.IsEnabled = false;
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mOkButton,
                OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));

            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton,
                CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);

            // Built last because it takes the refresh button and dropdown created in
            // CreateButtonsArea. Both the server load and the repository load report progress and
            // messages through the validation area.
            mProgressControls = new PlasticAvalonia.Ui.ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                mRefreshButton,
                mRepositoriesTable.Table,
                mServerDropDown);
        }

        Panel CreateButtonsArea(IFilterableTable filterableTable)
        {
            DockPanel dockPanel = new DockPanel();
            dockPanel.LastChildFill = false;

            mRefreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionRefreshBlue), 
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReloadListOfServersAndRepositories), 
                18);
            mEventExceptionsCatcher.SetClickEvent(
                mRefreshButton,
                RefreshButton_Click);

            TextBlock serverCaption = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ServerLabel));
            serverCaption.Margin = new Thickness(0, 0, 5, 0);
            serverCaption.VerticalAlignment = VerticalAlignment.Center;

            mServerDropDown = ControlBuilder.TextBoxes.CreateDropDownTextBox(
                string.Empty,
                new ContextMenu());

            mServerDropDown.Width = SERVER_COMBO_WIDTH;
            mEventExceptionsCatcher.SetSelectedIndexChangedEvent(
                mServerDropDown,
                ServerDropDown_SelectedIndexChanged);

            // Filters the repositories table, and its text is what IGetFilterText.Get returns.
            mFilterEntry = new FilterEntry(
                filterableTable,
                this);

            dockPanel.AddChildren<Control>(
                null,
                new Control[] { mRefreshButton },
                null,
                new Control[] { serverCaption, mServerDropDown, mFilterEntry },
                null);

            return dockPanel;
        }

        Button mRefreshButton;
        DropDownTextBox mServerDropDown;
        PlasticTable<RepositoryInfo> mRepositoriesTable;
        PlasticGui.IProgressControls mProgressControls;
        Button mOkButton;
        Button mCancelButton;
        FilterEntry mFilterEntry;

        /// <summary>
        /// True only while SetTargetServerItems does the first fill of the dropdown.
        /// </summary>
        private bool mbIsSelectionEventDisabled;
        /// <summary>
        /// Resolved server from the last Refresh, consumed by GetTargetServerToSelect.
        /// </summary>
        private string mSelectedServer;
        private string mProposedServer;

        private readonly Codice.Client.Common.WebApi.IPlasticWebRestApi mRestApi;
        private readonly Codice.Client.Common.GuiMessage.IGuiMessage mGuiMessage;
        private readonly PlasticGui.WorkspaceWindow.Home.Repositories.FillRepositoriesTable
            mFillRepositoryTable;

        private const int DIALOG_WIDTH = 800;
        private const int SERVER_COMBO_WIDTH = 300;
        private const int REPOSITORIES_TABLE_HEIGHT = 300;
    }
}
