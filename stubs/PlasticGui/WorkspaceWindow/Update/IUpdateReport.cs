// Stand-in for the GUI library's update report: shows the lines an update or a switch left to
// the user (items kept with their local changes).
using System.Collections;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Update
{
    public interface IUpdateReport
    {
        void Show(WorkspaceInfo wkInfo, IList reportLines);
    }
}
