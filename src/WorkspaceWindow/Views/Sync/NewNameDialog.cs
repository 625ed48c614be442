/*
 * Asks the user for a name in a modal text-entry dialog and returns the entered text, or null. The
 * creation flag selects between the directory-creation texts and the rename texts for the title,
 * error title and help line. Each submitted text is paired with the old name and handed to an
 * asynchronous validation together with the dialog's closer and progress controls. Exceptions go
 * to a shared handler rather than reaching the caller.
 */
using System;
using System.Threading.Tasks;

using AppUiFramework;

using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Sync;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Sync
{
    internal class NewNameDialog
    {
        const int DIALOG_WIDTH = 450;
        const int HORIZONTAL_ALIGNMENT = 100;

        internal static async Task<string> NewNameAsync(
            PlasticWindow window,
            string initialName,
            bool bIsCreation)
        {
            try
            {
                // A new item has no previous name, so validation gets an empty old name; a rename
                // compares against the initial name.
                string oldName = bIsCreation ? string.Empty : initialName;

                using (InputTextDialog dialog = new InputTextDialog(
                           DIALOG_WIDTH,
                           HORIZONTAL_ALIGNMENT,
                           bIsCreation ?
                               PlasticLocalization.GetString(
                                   PlasticLocalization.Name.SelectDestinationDirectory) :
                               PlasticLocalization.GetString(
                                   PlasticLocalization.Name.SelectNewName),
                           null,
                           PlasticLocalization.GetString(bIsCreation ?
                               PlasticLocalization.Name.DlgCreateErrorTitle :
                               PlasticLocalization.Name.RenameErrorTitle),
                           PlasticLocalization.GetString(bIsCreation ?
                               PlasticLocalization.Name.DirectoryNameEntryHelp :
                               PlasticLocalization.Name.NameEntryHelp),
                           initialName,
                           delegate(string text, IPlasticDialogCloser closer,
                               ProgressControlsForDialogs progressControls)
                           {
                               NewNameData newNameData =
                                   new NewNameData(oldName, text);

                               // Closing the dialog is left to the validation, which receives the
                               // closer and the progress controls.
                               NewNameValidation.AsyncValidation(
                                   newNameData, closer, progressControls);
                           }))
                {
                    // Any result other than Ok, such as a cancel, returns null.
                    if (await dialog.ShowDialog<DialogResult>(window) != DialogResult.Ok)
                        return null;

                    return dialog.NameEntry.Text;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                // Callers get null both for a cancel and for a failure, so the two cannot be told
                // apart.
                return null;
            }
        }
    }
}
