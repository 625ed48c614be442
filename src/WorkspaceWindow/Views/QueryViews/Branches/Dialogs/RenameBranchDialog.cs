/*
 * Asks for a new branch name in a modal text dialog and returns the outcome as a BranchRenameData.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using AppUiFramework;


namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;

/// <summary>
/// Dialog to ask for the new branch name.
/// </summary>
internal class RenameBranchDialog
{
    internal static async Task<BranchRenameData> RenameBranchAsync(
        Window window,
        RepositorySpec repSpec,
        BranchInfo branchInfo)
    {
        try
        {
            // The dialog starts with the branch's shortened name, and confirming runs the
            // validation lambda with the typed text.
            using (InputTextDialog dialog = new(
                DIALOG_WIDTH,
                HORIZONTAL_ALIGNMENT,
                PlasticLocalization.GetString(PlasticLocalization.Name.EditBranchCaption),
                null,
                PlasticLocalization.GetString(PlasticLocalization.Name.Name),
                PlasticLocalization.GetString(PlasticLocalization.Name.RenameButton),
                GetShorten.BranchNameFromString(branchInfo.Name),
                (text, closer, progressControls) =>
                {
                    BranchRenameData dataToValidate = new(
                        repSpec, branchInfo, text);

                    // Validation runs asynchronously and is handed the dialog's closer and
                    // progress controls, which the validation uses to report progress and close
                    // the dialog.
                    BranchRenameValidation.AsyncValidation(
                        dataToValidate, closer, progressControls);
                }))
            {
                DialogResult result = await dialog.ShowDialog<DialogResult>(window);

                // The entry text is read inside the using block, before the dialog is disposed;
                // Result is true only for DialogResult.Ok.
                return new BranchRenameData(repSpec, branchInfo, dialog.NameEntry.Text)
                {
                    Result = result == DialogResult.Ok
                };
            }
        }
        catch (Exception ex)
        {
            // Any failure is reported through the shared handler, and the caller gets a default
            // BranchRenameData instead of an exception.
            ExceptionsHandler.HandleException(ex);
            return new BranchRenameData();
        }
    }

    const int DIALOG_WIDTH = 450;
    const int HORIZONTAL_ALIGNMENT = 100;
}
