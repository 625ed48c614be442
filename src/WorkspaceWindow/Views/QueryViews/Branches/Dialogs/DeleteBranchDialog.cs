/*
 * Asks the user, in a modal dialog, to confirm deleting a list of branches, and reports the answer
 * as a bool. UserConfirmsDelete builds the dialog, awaits it, and returns true only when it closed
 * as Accepted; an error is reported and counts as a refusal. The Delete button is the default but
 * starts disabled, and ticking the confirmation check box enables it. Dispose, run by the using
 * block, detaches the three handlers that BuildComponents attached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia.Layout;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

using PlasticGui;
using Codice.CM.Common;

using AppUiFramework.Exceptions;
using AppUiFramework;

using Codice.Client.Common.Threading;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs
{
    internal class DeleteBranchDialog : PlasticDialog, IDisposable
    {
        internal CheckBox ConfirmationCheckBox { get { return mConfirmationCheckBox; } }
        internal Button DeleteButton { get { return mDeleteButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        internal static async Task<bool> UserConfirmsDelete(Window window, IList<BranchInfo> branchesToDelete)
        {
            try
            {
                using (DeleteBranchDialog dialog = new DeleteBranchDialog(branchesToDelete))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // Any result other than Accepted, including a window closed without either
                    // button, counts as no.
                    return (dialogResult == DialogResult.Accepted);
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return false;
            }
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteButton, DeleteButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(mConfirmationCheckBox, ConfirmationCheckBox_IsCheckedChanged);
        }

        internal DeleteBranchDialog(IList<BranchInfo> branchesToDelete)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.DeleteBranchTitle);
            Width = DIALOG_WIDTH;

            // Out parameters let BuildComponents assign the readonly fields, which C# allows only
            // from the constructor.
            BuildComponents(
                branchesToDelete,
                out mDeleteButton,
                out mCancelButton,
                out mConfirmationCheckBox);

            // Focus starts on the check box, because Delete stays disabled until it is ticked.
            mConfirmationCheckBox.FocusAsync();
        }

        void DeleteButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Accepted);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancelled);
        }

        void ConfirmationCheckBox_IsCheckedChanged(object sender, EventArgs e)
        {
            // IsChecked is a nullable bool. Comparing it with true treats both unchecked and
            // indeterminate (null) as not confirmed, which disables Delete.
            mDeleteButton.IsEnabled = mConfirmationCheckBox.IsChecked == true;
        }

        void BuildComponents(
            IList<BranchInfo> branchesToDelete,
            out Button deleteButton,
            out Button cancelButton,
            out CheckBox confirmationCheckBox)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.DeleteBranchTitle));
            // The confirmation message is built from the full list of branches to delete.
            SetExplanation(DeleteObjectsAlert.BuildDeleteBranchConfirmationMessage(branchesToDelete));

            AddComponents(CreateCannotUndoArea());

            deleteButton = ControlBuilder.Buttons.CreateDangerButton(PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
            deleteButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(deleteButton, DeleteButton_Clicked);
            // Disabled at first; ConfirmationCheckBox_IsCheckedChanged is the only code here that
            // enables it.
            deleteButton.IsEnabled = false;

            cancelButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Clicked);

            confirmationCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelForCheckboxConfirmationDeleteObjects));
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(confirmationCheckBox, ConfirmationCheckBox_IsCheckedChanged);
            confirmationCheckBox.HorizontalAlignment = HorizontalAlignment.Right;

            AddButtons(deleteButton, cancelButton);
            // The check box is placed in the button row as a fill panel and aligned to the right.
            AddFillPanelInButtonsArea(confirmationCheckBox);
        }

        /// <summary>
        /// Builds a horizontal row with a 16-unit warning icon, 5 units of space, and bold text
        /// saying the deletion cannot be undone.
        /// </summary>
        static Panel CreateCannotUndoArea()
        {
            Image warningImage = ControlBuilder.Images.CreateImage(PlasticImages.GetImage(PlasticImages.Name.WarningIconEmbedded), WARNING_ICON_SIZE);

            TextBlock alertLabelControl = ControlBuilder.TextBlocks.CreateMultilineTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.LabelForDeleteLockCannotBeUndoneWarning));
            alertLabelControl.FontWeight = Avalonia.Media.FontWeight.Bold;
            return EntriesPacker.CreateHPanel(SPACE_BETWEEN_WARNING_IMAGE_AND_TEXT, warningImage, alertLabelControl);
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        const int DIALOG_WIDTH = 575;
        const int WARNING_ICON_SIZE = 16;
        const int SPACE_BETWEEN_WARNING_IMAGE_AND_TEXT = 5;

        readonly CheckBox mConfirmationCheckBox;
        readonly Button mDeleteButton;
        readonly Button mCancelButton;
    }
}
