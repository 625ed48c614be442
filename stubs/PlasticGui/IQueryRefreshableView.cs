// Stand-in for the GUI library's interface of a query view that runs its query again and selects the given object.
using Codice.CM.Common;

namespace PlasticGui
{
    public interface IQueryRefreshableView
    {
        void RefreshAndSelect(RepObjectInfo objectToSelect);
    }
}
