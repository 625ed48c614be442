// Stand-in for the GUI library's interface of a list or table that a filter entry narrows.
namespace PlasticGui
{
    public interface IFilterableTable
    {
        void ApplyFilter(Filter filter);
    }
}
