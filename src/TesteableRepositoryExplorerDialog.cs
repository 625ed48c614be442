/*
 * Drives a repository explorer dialog from tests. Its refresh button, server combo box,
 * repositories table and OK and Cancel buttons are handed to a TesteableHelper, created in the
 * constructor, which performs each read or action.
 */
using AppUiFramework;
using AppUiFramework.Testing;

using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

using GuiTest.Interfaces.Plastic;

namespace PlasticAvalonia
{
    internal class TesteableRepositoryExplorerDialog : ITesteableRepositoryExplorerDialog
    {
        internal TesteableRepositoryExplorerDialog(RepositoryExplorerDialog dialog)
        {
            mDialog = dialog;

            mHelper = new TesteableHelper();
        }

        public void ClickRefreshButton()
        {
            mHelper.ClickButton(mDialog.RefreshButton);
        }

        public bool IsRefreshButtonEnabled()
        {
            return mHelper.IsEnabled(mDialog.RefreshButton);
        }

        public string GetSelectedServer()
        {
            return mHelper.GetTextFieldValue(mDialog.ServerComboBox);
        }

        public void SetSelectedServer(string server)
        {
            mHelper.ChangeEntry(mDialog.ServerComboBox, server);
        }

        public int GetRepositoriesCount()
        {
            return mHelper.GetTableRowCount(mDialog.RepositoriesTable);
        }

        /// <summary>
        /// The row is found by matching repName in the column named "Name", and that index is then
        /// selected in the same table.
        /// </summary>
        public void SelectRepository(string repName)
        {
            int repositoryIndex = mHelper.GetRowIndex(
                mDialog.RepositoriesTable, repName, "Name");

            mHelper.SelectRow(mDialog.RepositoriesTable, repositoryIndex);
        }

        public void ClickOkButton()
        {
            mHelper.ClickButton(mDialog.OkButton);
        }

        public void ClickCancelButton()
        {
            mHelper.ClickButton(mDialog.CancelButton);
        }

        RepositoryExplorerDialog mDialog;
        TesteableHelper mHelper;
    }
}
