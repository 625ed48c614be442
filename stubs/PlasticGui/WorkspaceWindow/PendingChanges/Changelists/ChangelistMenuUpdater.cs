// Stands in for the GUI library's rules of which changelist menu entries the selection allows.
using System;
using System.Collections.Generic;

using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    [Flags]
    public enum ChangelistMenuOperations
    {
        None = 0,
        Checkin = 1,
        Shelve = 2,
        Undo = 4,
        CreateNew = 8,
        Edit = 16,
        Delete = 32,
        ShowAndSubmenu = 64
    }

    public static class ChangelistMenuUpdater
    {
        // Changelist entries act on selected changelist rows; "move to" acts on selected changes.
        public static ChangelistMenuOperations GetAvailableMenuOperations(
            SelectedChangesGroupInfo changesInfo, List<ChangeListInfo> changelists)
        {
            ChangelistMenuOperations result = ChangelistMenuOperations.CreateNew;

            bool bHasChanges = changesInfo != null && changesInfo.SelectedChanges.Count > 0;

            if (bHasChanges && changelists.Count == 0)
                result |= ChangelistMenuOperations.ShowAndSubmenu;

            if (changelists.Count == 0)
                return result;

            result |= ChangelistMenuOperations.Checkin |
                ChangelistMenuOperations.Shelve |
                ChangelistMenuOperations.Undo;

            if (changelists.Exists(c => c.Type == ChangeListType.Default))
                return result;

            result |= ChangelistMenuOperations.Delete;

            if (changelists.Count == 1 && !bHasChanges)
                result |= ChangelistMenuOperations.Edit;

            return result;
        }
    }
}
