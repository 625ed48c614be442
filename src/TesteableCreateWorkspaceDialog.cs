/*
 * Wraps a CreateWorkspaceDialog so UI tests can drive it through ITesteableCreateWorkspaceDialog.
 * Each method passes one of the dialog's controls to a TesteableHelper, which changes entry text,
 * clicks buttons, selects or reads combo box options, or reads a control's text. The wrapper keeps
 * no state besides the dialog and helper set in the constructor, so every call acts on the
 * dialog's controls as they are at that moment.
 */
using Avalonia.Controls;
using AppUiFramework.Testing;
using GuiTest.Interfaces.Plastic;

namespace PlasticAvalonia
{
    internal class TesteableCreateWorkspaceDialog : ITesteableCreateWorkspaceDialog
    {
        /// <summary>
        /// The dialog must already be built, because every method reads one of its control
        /// properties.
        /// </summary>
        internal TesteableCreateWorkspaceDialog(
            Home.Repositories.RepositoriesWithWorkspaces.Dialogs.CreateWorkspaceDialog dialog)
        {
            mDialog = dialog;
            mHelper = new TesteableHelper();
        }

        public void ChangeWorkspaceNameEntry(string wkName)
        {
            mHelper.ChangeEntry(mDialog.WorkspaceNameEntry, wkName);
        }

        public void ChangeWorkspacePathEntry(string wkPath)
        {
            mHelper.ChangeEntry(mDialog.WorkspacePathEntry, wkPath);
        }

        /// <summary>
        /// Reports whether the repositories combo box has any entries, which test code can check
        /// before calling SelectRepository or reading the selected text.
        /// </summary>
        public bool IsRepositoryComboBoxFilled()
        {
            return mHelper.IsFilled(mDialog.RepositoriesComboBox);
        }

        public void SelectRepository(string repName)
        {
            mHelper.SelectComboOption(repName, mDialog.RepositoriesComboBox);
        }

        public string GetSelectedRepositoryComboBoxText()
        {
            return mHelper.GetSelectedComboBoxEntryText(mDialog.RepositoriesComboBox);
        }

        /// <summary>
        /// "Choose" in this method's name corresponds to the dialog's ExploreRepositoriesButton, so
        /// the method and control names differ.
        /// </summary>
        public void ClickChooseButton()
        {
            mHelper.ClickButton(mDialog.ExploreRepositoriesButton);
        }

        public void ClickCreateButton()
        {
            mHelper.ClickButton(mDialog.CreateButton);
        }

        public void ClickCancelButton()
        {
            mHelper.ClickButton(mDialog.CancelButton);
        }

        /// <summary>
        /// The error message is read from the dialog's notification label rather than returned by
        /// the create action.
        /// </summary>
        public string GetErrorMessage()
        {
            return mHelper.GetTextFieldValue(mDialog.NotificationLabel);
        }

        public string GetWorkspaceName()
        {
            return mHelper.GetTextFieldValue(mDialog.WorkspaceNameEntry);
        }

        public string GetWorkspacePath()
        {
            return mHelper.GetTextFieldValue(mDialog.WorkspacePathEntry);
        }

        TesteableHelper mHelper;
        Home.Repositories.RepositoriesWithWorkspaces.Dialogs.CreateWorkspaceDialog mDialog;
    }
}
