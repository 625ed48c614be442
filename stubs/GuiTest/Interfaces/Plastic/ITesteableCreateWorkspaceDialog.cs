// Stands in for the GUI test kit's driver interface of the create-workspace dialog.
namespace GuiTest.Interfaces.Plastic
{
    public interface ITesteableCreateWorkspaceDialog
    {
        void ChangeWorkspaceNameEntry(string wkName);
        void ChangeWorkspacePathEntry(string wkPath);
        bool IsRepositoryComboBoxFilled();
        void SelectRepository(string repName);
        string GetSelectedRepositoryComboBoxText();
        void ClickChooseButton();
        void ClickCreateButton();
        void ClickCancelButton();
        string GetErrorMessage();
        string GetWorkspaceName();
        string GetWorkspacePath();
    }
}
