// Stands in for the GUI library's callbacks of the changelist menus of the pending changes view.
using System.Collections.Generic;

using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public interface IChangelistMenuOperations
    {
        void MoveToChangelist(List<ChangeInfo> changes, string targetChangelist);
        void MoveToNewChangelist(List<ChangeInfo> changes);
        void Checkin();
        void Shelve();
        void Undo();
        void CreateNew();
        void Edit();
        void Delete();
        SelectedChangesGroupInfo GetSelectedChangesGroupInfo();
        List<ChangeListInfo> GetSelectedChangelistInfos();
    }
}
