// Stand-in for the GUI library's contract of the workspace explorer that item operations refresh.
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Items
{
    public interface IItemsRefreshableView
    {
        void RefreshAndSelect();
        void RefreshAndSelect(List<string> pathsToSelect);
        void Redraw();
    }
}
