// Stands in for the GUI test kit's driver interface of the repository explorer dialog.
namespace GuiTest.Interfaces.Plastic
{
    public interface ITesteableRepositoryExplorerDialog
    {
        void ClickRefreshButton();
        bool IsRefreshButtonEnabled();
        string GetSelectedServer();
        void SetSelectedServer(string server);
        int GetRepositoriesCount();
        void SelectRepository(string repName);
        void ClickOkButton();
        void ClickCancelButton();
    }
}
