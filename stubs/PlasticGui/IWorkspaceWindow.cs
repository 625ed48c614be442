// Stand-in for the GUI library's workspace window interface: what views ask of the window
// that holds them.
namespace PlasticGui
{
    public interface IWorkspaceWindow
    {
        void UpdateTitle();
        void RefreshView(ViewType viewType);
    }
}
