// Stand-in for the GUI library's contract of a query view that reloads and then selects an object.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow
{
    public interface IQueryRefreshableView
    {
        void RefreshAndSelect(RepObjectInfo objectToSelect);
    }
}
