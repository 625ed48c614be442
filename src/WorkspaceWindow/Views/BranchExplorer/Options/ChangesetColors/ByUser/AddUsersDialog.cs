/*
 * A modal dialog in which the user picks one or more users from a filterable table, with the
 * outcome returned as a UsersData. SelectUsers builds the dialog, awaits ShowDialog and then reads
 * mUserData. Only CloseDialogOk replaces mUserData with the selected rows, so after a cancel it
 * still holds the empty instance set when the field was initialized. OK, Enter and double-tap all
 * go through CloseDialogOk, and the event handlers attached in BuildComponents are detached again
 * in Dispose, which the using block in SelectUsers runs once the dialog has closed.
 */
using System;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser
{
    /// <summary>
    /// Carries the dialog outcome: Result says whether the user accepted, and Users holds the
    /// chosen users, which is null when nothing was chosen or an error occurred.
    /// </summary>
    public class UsersData
    {
        public bool Result;
        public System.Collections.Generic.List<ResolvedUser> Users;

        public UsersData(System.Collections.Generic.List<ResolvedUser> users)
        {
            // A new instance reads as not accepted until Result is set explicitly.
            Result = false;
            Users = users;
        }
    }

    internal class AddUsersDialog : PlasticDialog, IDisposable
    {
        internal static async Task<UsersData> SelectUsers(
            Window parent,
            System.Collections.Generic.List<ResolvedUser> users)
        {
            try
            {
                using (AddUsersDialog dialog = new AddUsersDialog(users))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(parent);

                    UsersData result = dialog.mUserData;
                    // Result is taken from the value passed to Close, so a cancelled dialog
                    // reports false while Users stays null from the initial field value.
                    result.Result = dialogResult == DialogResult.Accepted;

                    return result;
                }
            }
            catch (Exception ex)
            {
                // On any failure the error is reported and an unaccepted result with null Users is
                // returned, so callers must handle a null list.
                ExceptionsHandler.HandleException(ex);
                return new UsersData(null);
            }
        }

        AddUsersDialog(System.Collections.Generic.List<ResolvedUser> users)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.AddUsersFromChangesetUsers);
            Width = DIALOG_WIDTH;

            // BuildComponents must run first because FillData uses the table and the filter entry
            // that it creates.
            BuildComponents();

            FillData(users);
        }

        /// <summary>
        /// Detaches each of the five handlers attached in BuildComponents, one for one, before
        /// disposing the table.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mUsersTable.Table, UsersTable_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mUsersTable.Table.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mSelectAllButton, SelectAllButton_Clicked);

            mUsersTable.Dispose();
        }

        void FillData(
            System.Collections.Generic.List<ResolvedUser> users)
        {
            // Passes the current filter text so that the table shows only matching rows from the
            // start.
            mUsersTable.FillEntriesAndSelectRows(users, null, mFilterEntry.GetText());
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            CloseDialogOk();
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void UsersTable_DoubleTapped(object sender, RoutedEventArgs e)
        {
            ProcessDataGridEvent.DoubleTapped(
                mUsersTable.Table,
                OnUsersTableDoubleTapped,
                e);
        }

        void OnUsersTableDoubleTapped()
        {
            CloseDialogOk();
        }

        void CloseDialogOk()
        {
            // The OK button is disabled with no selection, but a double-tap also reaches this
            // method, so this check keeps an empty selection from being accepted.
            if (mUsersTable.GetSelectedRowsCount() == 0)
                return;

            // The field must be replaced before Close so that SelectUsers finds the selected users
            // when the awaited ShowDialog resumes.
            mUserData = new UsersData(mUsersTable.GetSelectedRows());
            mUserData.Result = true;

            Close(DialogResult.Accepted);
        }

        void Selection_SelectionChanged(
            object sender,
            TreeSelectionModelSelectionChangedEventArgs e)
        {
            // Keeps OK enabled only while at least one row is selected.
            mOkButton.IsEnabled = mUsersTable.GetSelectedRowsCount() > 0;
        }

        void SelectAllButton_Clicked(object sender, RoutedEventArgs e)
        {
            mUsersTable.SelectAll();
        }

        void BuildComponents()
        {
            // The default equality comparer makes rows match through ResolvedUser's own Equals.
            mUsersTable = new PlasticTable<ResolvedUser>(
                UsersTableDefinition.BuildColumns(),
                UsersTableDefinition.BuildCellRenderFunction(),
                UsersTableDefinition.BuildSearchValueFunction(),
                System.Collections.Generic.EqualityComparer<ResolvedUser>.Default,
                UsersTableDefinition.BuildColumnComparers(),
                UsersTableDefinition.TableFilter.Filter,
                1,
                PlasticLocalization.GetString(PlasticLocalization.Name.UsersTableEmptyText),
                true,
                "SecurityMembersTable",
                new Thickness(1),
                null);

            mUsersTable.Table.Height = DEFAULT_TABLE_HEIGHT;

            mEventExceptionsCatcher.SetDoubleTappedEvent(mUsersTable.Table, UsersTable_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mUsersTable.Table.RowSelection, Selection_SelectionChanged);

            // Stacks the label, the filter box and the table in that order.
            AddComponents(
                TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterUsersByText)),
                CreateFilterArea(mUsersTable),
                mUsersTable.Table);

            mOkButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault lets Enter trigger OK, and IsCancel below lets Escape trigger Cancel.
            mOkButton.IsDefault = true;
            // Starts disabled because no row is selected yet.
            mOkButton.IsEnabled = false;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Clicked);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            AddButtons(mOkButton, mCancelButton, null);

            mSelectAllButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectAllButton));
            mEventExceptionsCatcher.SetClickEvent(mSelectAllButton, SelectAllButton_Clicked);

            AddLeftPanelInButtonsArea(mSelectAllButton);
        }

        Panel CreateFilterArea(IFilterableTable filterableTable)
        {
            // Stored in a field because FillData reads its text when the dialog is first filled.
            mFilterEntry = new FilterEntry(filterableTable, this);

            DockPanel result = new DockPanel();

            result.AddChildren(
                null, null, null, mFilterEntry, null);

            return result;
        }

        FilterEntry mFilterEntry;
        PlasticTable<ResolvedUser> mUsersTable;

        Button mOkButton;
        Button mCancelButton;
        Button mSelectAllButton;
        /// <summary>
        /// Starts as an empty instance so SelectUsers has something to return when the dialog is
        /// cancelled.
        /// </summary>
        UsersData mUserData = new UsersData(null);

        const int DIALOG_WIDTH = 680;
        const int DEFAULT_TABLE_HEIGHT = 255;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
