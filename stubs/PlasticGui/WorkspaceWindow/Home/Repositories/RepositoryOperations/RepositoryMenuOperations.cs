// Stands in for the GUI library's repository menu operations: where they find the view switcher.
namespace PlasticGui.WorkspaceWindow.Home.Repositories.RepositoryOperations
{
    public static class RepositoryMenuOperations
    {
        public interface IGetViewSwitcher
        {
            IViewSwitcher Get();
        }
    }
}
