/*
 * Wraps a DeleteRepositoryDialog for UI tests through ITesteableDeleteRepositoryDialog, sending
 * text entry, button clicks and the OK button state query to a TesteableHelper that acts on the
 * dialog's controls.
 */
using GuiTest.Interfaces.Plastic;
using AppUiFramework.Testing;

namespace PlasticAvalonia
{
    public class TesteableDeleteRepositoryDialog : ITesteableDeleteRepositoryDialog
    {
        internal TesteableDeleteRepositoryDialog(
            Home.Repositories.RepositoriesWithWorkspaces.Dialogs.DeleteRepositoryDialog dialog)
        {
            mDialog = dialog;
            mHelper = new TesteableHelper();
        }

        /// <summary>
        /// The typed text goes into the dialog's RepNameEntry field; the parameter name suggests a
        /// repository name is expected.
        /// </summary>
        public void EnterText(string repName)
        {
            mHelper.ChangeEntry(mDialog.RepNameEntry, repName);
        }

        public void ClickOkButton()
        {
            mHelper.ClickButton(mDialog.OKButton);
        }

        public void ClickCancelButton()
        {
            mHelper.ClickButton(mDialog.CancelButton);
        }

        /// <summary>
        /// Tests can call this after EnterText to see whether the entered text has enabled the OK
        /// button.
        /// </summary>
        public bool IsOkButtonEnabled()
        {
            return mHelper.IsEnabled(mDialog.OKButton);
        }

        TesteableHelper mHelper;
        Home.Repositories.RepositoriesWithWorkspaces.Dialogs.DeleteRepositoryDialog mDialog;
    }
}
