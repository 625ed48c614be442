// Stands in for the GUI test kit's driver interface of the rename-workspace dialog.
namespace GuiTest.Interfaces.Plastic
{
    public interface ITesteableRenameWorkspaceDialog
    {
        void ChangeWorkspaceNameEntry(string wkName);
        void ClickRenameButton();
        void ClickCancelButton();
    }
}
