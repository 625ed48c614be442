// Stand-in for the GUI library's discard of the shelved changes kept for a workspace's branch:
// deletes the shelve on the stand-in server, hides the notice, closes a merge view showing that
// shelve and checks again.
using System;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Merge;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.CheckShelvedChanges
{
    public static class ShelvedChangesNotificationPanelOperations
    {
        public static void DiscardShelvedChanges(
            WorkspaceInfo wkInfo,
            ChangesetInfo shelveInfo,
            IUpdateShelvedChangesNotification updateShelvedChanges,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IViewSwitcher viewSwitcher,
            IRefreshView refreshView)
        {
            if (shelveInfo == null)
                return;

            Store.Update(Workspaces.GetRepositorySpec(wkInfo), data =>
            {
                data.Shelves.RemoveAll(s => s.ChangesetId == shelveInfo.ChangesetId);
                return data.ShelveTrees.Remove(shelveInfo.ChangesetId);
            });

            updateShelvedChanges.Hide(wkInfo);

            IMergeView mergeView = viewSwitcher == null ? null : viewSwitcher.GetMergeView();
            ChangesetInfo mergedShelve = mergeView == null ? null : mergeView.GetObjectInfo() as ChangesetInfo;

            if (mergedShelve != null && mergedShelve.ChangesetId == shelveInfo.ChangesetId)
                viewSwitcher.CloseMergeView();

            if (shelvedChangesUpdater != null)
                shelvedChangesUpdater.Update(DateTime.Now);
        }
    }
}
