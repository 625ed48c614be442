// Stand-in for the GUI library's interface of a view that can reload its content.
namespace PlasticGui
{
    public interface IRefreshableView
    {
        void Refresh();
    }
}
