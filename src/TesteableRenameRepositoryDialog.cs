/*
 * Wraps the generic InputTextDialog for UI tests renaming a repository, sending each call to a
 * TesteableHelper that acts on the dialog's name entry, buttons and notification label.
 */
using GuiTest.Interfaces.Plastic;
using AppUiFramework.Testing;

namespace PlasticAvalonia
{
    public class TesteableRenameRepositoryDialog : ITesteableRenameRepositoryDialog
    {
        internal TesteableRenameRepositoryDialog(
            PlasticAvalonia.Ui.InputTextDialog dialog)
        {
            mDialog = dialog;
            mHelper = new TesteableHelper();
        }

        public void ChangeRepositoryNameEntry(string repName)
        {
            mHelper.ChangeEntry(mDialog.NameEntry, repName);
        }

        /// <summary>
        /// Rename is carried out by the dialog's generic OkButton, since InputTextDialog has no
        /// rename-specific button.
        /// </summary>
        public void ClickRenameButton()
        {
            mHelper.ClickButton(mDialog.OkButton);
        }

        public void ClickCancelButton()
        {
            mHelper.ClickButton(mDialog.CancelButton);
        }

        /// <summary>
        /// Reads any message the dialog shows in its notification label, for example after a rename
        /// click.
        /// </summary>
        public string GetErrorMessage()
        {
            return mHelper.GetTextFieldValue(mDialog.NotificationLabel);
        }

        TesteableHelper mHelper;
        PlasticAvalonia.Ui.InputTextDialog mDialog;
    }
}
