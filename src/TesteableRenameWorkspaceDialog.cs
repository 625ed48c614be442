/*
 * Wraps the same InputTextDialog type for UI tests renaming a workspace, sending name entry and
 * button clicks to a TesteableHelper; unlike the repository rename wrapper it offers no way to
 * read an error message.
 */
using GuiTest.Interfaces.Plastic;
using AppUiFramework.Testing;

namespace PlasticAvalonia
{
    internal class TesteableRenameWorkspaceDialog : ITesteableRenameWorkspaceDialog
    {
        internal TesteableRenameWorkspaceDialog(
            PlasticAvalonia.Ui.InputTextDialog dialog)
        {
            mDialog = dialog;
            mHelper = new TesteableHelper();
        }

        public void ChangeWorkspaceNameEntry(string wkName)
        {
            mHelper.ChangeEntry(mDialog.NameEntry, wkName);
        }

        /// <summary>
        /// Rename maps to the dialog's generic OkButton.
        /// </summary>
        public void ClickRenameButton()
        {
            mHelper.ClickButton(mDialog.OkButton);
        }

        public void ClickCancelButton()
        {
            mHelper.ClickButton(mDialog.CancelButton);
        }

        TesteableHelper mHelper;
        PlasticAvalonia.Ui.InputTextDialog mDialog;
    }
}
