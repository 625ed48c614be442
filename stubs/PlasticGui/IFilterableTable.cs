// Stands in for the GUI library's contract of a list or table that a text filter narrows.
namespace PlasticGui
{
    public interface IFilterableTable
    {
        void ApplyFilter(Filter filter);
    }
}
