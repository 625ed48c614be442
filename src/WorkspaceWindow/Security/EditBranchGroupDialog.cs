/*
 * Modal dialog for choosing the branches in a branch group, acting as the view for
 * EditBranchGroupDialogLogic. The logic object keeps the branch id list and calls back through
 * IEditBranchGroupDialog to fill the table, ask the user for branches and read the current
 * selection. Show builds the dialog, blocks until it closes, then reads the ids from the logic and
 * reports a cancel for any result other than OK. Every handler hooked through
 * mEventExceptionsCatcher is unhooked again in Dispose, which the using declaration in Show
 * triggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Security;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class EditBranchGroupDialog :
        PlasticDialog,
        EditBranchGroupDialogLogic.IEditBranchGroupDialog,
        IDisposable
    {
        internal static SecuredPathsViewLogic.EditBranchGroupDialogResult Show(
            SecuredPathsViewLogic securedPathsViewLogic,
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            SecuredPathInfo branchGroup,
            GuiHelpEvents guiHelpEvents,
            Window parent)
        {
            using EditBranchGroupDialog dialog = new(
                securedPathsViewLogic,
                wkInfo,
                repInfo,
                branchGroup,
                guiHelpEvents);

            // Blocks until the dialog closes. The using declaration keeps the dialog alive until
            // Show returns, so GetBranchIds below still reads from an undisposed dialog.
            DialogResult result = dialog.ShowDialogSync<DialogResult>(parent);

            // BranchIds is filled whatever the result, so Canceled is what tells the caller
            // whether to apply it.
            return new SecuredPathsViewLogic.EditBranchGroupDialogResult()
            {
                BranchIds = dialog.GetBranchIds(),
                Canceled = result != DialogResult.OK
            };
        }


        /// <summary>
        /// Dispose is implemented explicitly, so it is reached only through IDisposable, as the
        /// using in Show does. It unhooks the four button handlers and the closing handler, then
        /// disposes the table.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mAddButton, AddButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteButton, DeleteButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetClosingEvent(
                this, EditBranchGroupDialog_WillClose);

            mBranchesTable.Dispose();
        }

        /// <summary>
        /// Initialized before the constructor body runs, so it is ready when BuildComponents hooks
        /// the button events.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new();

        EditBranchGroupDialog(
            SecuredPathsViewLogic securedPathsViewLogic,
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            SecuredPathInfo branchGroup,
            GuiHelpEvents guiHelpEvents)
        {
            mWkInfo = wkInfo;
            mRepInfo = repInfo;
            mGuiHelpEvents = guiHelpEvents;

            // Builds the table before the logic exists and receives the branch group, so
            // mBranchesTable is already in place for any callback into SetupBranchesView.
            BuildComponents();

            mEditBranchGroupDialogLogic = new EditBranchGroupDialogLogic(
                this,
                securedPathsViewLogic);

            mEditBranchGroupDialogLogic.SetBranchGroup(branchGroup);

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.SecurityEditBranchGroupTitle);
            Width = DIALOG_WIDTH;

            // Hooked last, so OnBranchGroupDialogClose runs on every close, whether through OK,
            // Cancel or the window frame.
            mEventExceptionsCatcher.SetClosingEvent(
                this, EditBranchGroupDialog_WillClose);
        }

        void EditBranchGroupDialogLogic.IEditBranchGroupDialog.SetupBranchesView(
            List<long> branches)
        {
            // Each id is resolved to a BranchInfo through BranchCache for this repository, and the
            // whole list replaces the table contents.
            mBranchesTable.FillEntriesAndSelectRows(
                branches
                    .Select(b => BranchCache.GetBranch(mRepInfo, b))
                    .ToList(),
                null,
                null);
        }

        List<long> EditBranchGroupDialogLogic.IEditBranchGroupDialog.ShowBranchSelectionDialog()
        {
            // The title uses fixed English text plus the repository spec, not a localized string.
            string title = string.Format(
                "{0} on repository '{1}'",
                "find branch",
                mRepInfo.GetRepSpec().ToString());

            List<BranchInfo> branchesInWorkspace =
                PlasticAvalonia.WorkspaceWindow.ExplorerDialogs.BranchesExplorerDialog.AskForBranchesInWorkspace(
                    this,
                    mWkInfo,
                    title,
                    mGuiHelpEvents);

            // A null answer from the explorer dialog is passed on as null rather than turned into
            // an empty list. Otherwise the chosen branches are reduced to their ids.
            if (branchesInWorkspace == null)
                return null;

            return branchesInWorkspace.Select(
                b => b.Id).ToList();
        }

        List<long> EditBranchGroupDialogLogic.IEditBranchGroupDialog.GetSelectedBranches()
        {
            // Returns ids only for the selected rows, which the logic uses when the Delete button
            // is clicked.
            return mBranchesTable
                .GetSelectedRows()
                .Select(b => b.BranchId)
                .ToList();
        }

        internal long[] GetBranchIds()
        {
            return mEditBranchGroupDialogLogic.GetBranchIds();
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            // The logic handles OK before the window closes, so its branch list is final by the
            // time Show reads GetBranchIds.
            mEditBranchGroupDialogLogic.OnOkButtonClick();
            Close(DialogResult.OK);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void AddButton_Clicked(object sender, EventArgs e)
        {
            mEditBranchGroupDialogLogic.OnAddBranchButtonClick();
        }

        void DeleteButton_Clicked(object sender, EventArgs e)
        {
            mEditBranchGroupDialogLogic.OnDeleteBranchButtonClick();
        }

        void EditBranchGroupDialog_WillClose(object sender, EventArgs e)
        {
            mEditBranchGroupDialogLogic.OnBranchGroupDialogClose();
        }

        void BuildComponents()
        {
            // The table is assembled from the BranchGroupTableDefinition parts and compares rows
            // with BranchInfo's default equality.
            mBranchesTable = new PlasticTable<BranchInfo>(
                BranchGroupTableDefinition.BuildColumns(),
                BranchGroupTableDefinition.BuildCellRenderFunction(),
                BranchGroupTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<BranchInfo>.Default,
                BranchGroupTableDefinition.BuildColumnComparers(),
                null,
                1,
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchesLabel),
                false,
                BranchGroupTableDefinition.NAME,
                new Avalonia.Thickness(1),
                null);

            mBranchesTable.Table.Height = TABLE_HEIGHT;

            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.SecurityEditBranchGroupTitle));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.SecurityEditBranchGroupSubtitle));

            // CreateButtonsArea also creates mAddButton and mDeleteButton, which Dispose later
            // unhooks.
            AddComponents(
                CreateButtonsArea(),
                mBranchesTable.Table);

            mOkButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault lets Enter trigger OK, and IsCancel on the Cancel button lets Escape
            // trigger Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mOkButton, OkButton_Clicked);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Clicked);

            AddButtons(mOkButton, mCancelButton);

            ValidationArea validationArea = new();
            AddLeftPanelInButtonsArea(validationArea);
        }

        Panel CreateButtonsArea()
        {
            mAddButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddButton));
            mEventExceptionsCatcher.SetClickEvent(
                mAddButton, AddButton_Clicked);

            mDeleteButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
            mEventExceptionsCatcher.SetClickEvent(
                mDeleteButton, DeleteButton_Clicked);

            return EntriesPacker.CreateHPanel(5, mAddButton, mDeleteButton);
        }

        Button mAddButton;
        Button mDeleteButton;
        Button mOkButton;
        Button mCancelButton;
        PlasticTable<BranchInfo> mBranchesTable;

        readonly WorkspaceInfo mWkInfo;
        readonly RepositoryInfo mRepInfo;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly EditBranchGroupDialogLogic mEditBranchGroupDialogLogic;

        const int DIALOG_WIDTH = 730;
        const int TABLE_HEIGHT = 200;
    }
}
