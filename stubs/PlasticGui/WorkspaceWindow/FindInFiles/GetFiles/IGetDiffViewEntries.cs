// Stands in for the GUI library's source of the files a find in files looks into: all the diffs'
// entries, those the list shows, or the current one.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.FindInFiles.GetFiles
{
    public interface IGetDiffViewEntries
    {
        List<DiffViewEntry> GetAllEntries();
        List<DiffViewEntry> GetVisibleEntries();
        DiffViewEntry GetCurrentEntry();
    }
}
