/*
 * Asks the user for a new label name in a modal text-input dialog that starts with the label's
 * current name. Each submitted name is wrapped in a LabelRenameData and handed to the shared
 * label-rename validation, together with the dialog's closer and progress controls. When the
 * dialog closes, the method returns the final text and whether the dialog ended with OK.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.LogWrapper;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels.Dialogs
{
    internal class RenameLabelDialog
    {
        /// <summary>
        /// Callers must check Result, because the returned data always carries whatever text is in
        /// the name box, even when the dialog was cancelled. Any exception goes to the global
        /// handler and yields default(LabelRenameData).
        /// </summary>
        internal static async Task<LabelRenameData> RenameLabelAsync(
            RepositorySpec repSpec,
            MarkerInfo labelInfo,
            Window window)
        {
            try
            {
                using (InputTextDialog dialog = new InputTextDialog(
                           DIALOG_WIDTH,
                           HORIZONTAL_ALIGNMENT,
                           PlasticLocalization.GetString(PlasticLocalization.Name.RenameDialogTitle),
                           null,
                           PlasticLocalization.GetString(PlasticLocalization.Name.RenameDialogMessage),
                           PlasticLocalization.GetString(PlasticLocalization.Name.RenameButton),
                           labelInfo.Name,
                           (text, closer, progressControls) =>
                           {
                               // This runs for each submission, so each attempt is validated with
                               // a fresh object built from the current text.
                               LabelRenameData labelRenameData = new LabelRenameData(
                                   repSpec,
                                   labelInfo,
                                   text);

                               LabelRenameValidation.AsyncValidation(
                                   labelRenameData,
                                   closer,
                                   progressControls);
                           }))
                {
                    DialogResult result = await dialog.ShowDialog<DialogResult>(window);

                    // The text is read inside the using block, before the dialog is disposed. Only
                    // DialogResult.Ok maps to Result = true.
                    return new LabelRenameData(repSpec, labelInfo, dialog.NameEntry.Text)
                    {
                        Result = result == DialogResult.Ok
                    };
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                // Callers get the type's default value here, not a populated result.
                return default(LabelRenameData);
            }
        }

        const int DIALOG_WIDTH = 450;
        const int HORIZONTAL_ALIGNMENT = 100;
    }
}
