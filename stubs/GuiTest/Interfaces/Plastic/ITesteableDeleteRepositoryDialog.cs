// Stands in for the GUI test kit's driver interface of the delete-repository dialog.
namespace GuiTest.Interfaces.Plastic
{
    public interface ITesteableDeleteRepositoryDialog
    {
        void EnterText(string repName);
        void ClickOkButton();
        void ClickCancelButton();
        bool IsOkButtonEnabled();
    }
}
