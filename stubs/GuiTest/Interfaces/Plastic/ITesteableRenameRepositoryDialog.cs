// Stands in for the GUI test kit's driver interface of the rename-repository dialog.
namespace GuiTest.Interfaces.Plastic
{
    public interface ITesteableRenameRepositoryDialog
    {
        void ChangeRepositoryNameEntry(string repName);
        void ClickRenameButton();
        void ClickCancelButton();
        string GetErrorMessage();
    }
}
