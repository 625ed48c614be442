// Stand-in for the GUI library's report of the items an update or switch couldn't bring.
using System.Collections;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Update
{
    public interface IUpdateReport
    {
        void Show(WorkspaceInfo wkInfo, IList reportLines);
    }
}
