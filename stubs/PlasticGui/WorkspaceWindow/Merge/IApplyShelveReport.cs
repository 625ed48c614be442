// Stand-in for the GUI library's report of the items applying a shelve couldn't bring.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public interface IApplyShelveReport
    {
        void Show(WorkspaceInfo wkInfo, List<ItemError> errors);
    }
}
