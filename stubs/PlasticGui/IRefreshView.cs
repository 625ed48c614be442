// Stands in for the GUI library's view refresher, which windows opened from a view hold on to.
namespace PlasticGui
{
    public interface IRefreshView
    {
    }
}
