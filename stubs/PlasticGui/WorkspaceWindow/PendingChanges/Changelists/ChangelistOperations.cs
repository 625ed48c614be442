// Stand-in for the GUI library's changelist operations of the pending changes view, kept in
// the workspace's metadata by the stand-in server; the view is refreshed afterwards.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Commands;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public class ChangelistCreationData
    {
        public ChangeListInfo ChangelistInfo { get; private set; }
        public bool Result { get; set; }

        public ChangelistCreationData()
        {
        }

        public ChangelistCreationData(ChangeListInfo changelistInfo)
        {
            ChangelistInfo = changelistInfo;
        }
    }

    public static class ChangelistOperations
    {
        public static void CreateNew(
            WorkspaceInfo wkInfo,
            IRefreshableView refreshableView,
            ChangelistCreationData changelistCreationData)
        {
            if (!changelistCreationData.Result)
                return;

            ChangeListInfo changelist = changelistCreationData.ChangelistInfo;
            Workspaces.SaveChangelist(
                wkInfo, null, changelist.Name, changelist.Description, changelist.IsPersistent);

            refreshableView.Refresh();
        }

        public static void Edit(
            WorkspaceInfo wkInfo,
            IRefreshableView refreshableView,
            ChangeListInfo changelistInfo,
            ChangelistCreationData changelistCreationData)
        {
            if (!changelistCreationData.Result)
                return;

            ChangeListInfo changelist = changelistCreationData.ChangelistInfo;
            Workspaces.SaveChangelist(
                wkInfo, changelistInfo.Name, changelist.Name, changelist.Description, changelist.IsPersistent);

            refreshableView.Refresh();
        }

        // The changes of a deleted changelist go back to the default one.
        public static void Delete(
            WorkspaceInfo wkInfo,
            IRefreshableView refreshableView,
            List<ChangelistNode> changelists)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);

            foreach (ChangelistNode changelist in changelists)
                metadata.Changelists.RemoveAll(c => c.Name == changelist.ChangelistInfo.Name);

            metadata.Save(wkInfo.ClientPath);

            refreshableView.Refresh();
        }

        public static void MoveToChangelist(
            WorkspaceInfo wkInfo,
            IRefreshableView refreshableView,
            List<ChangeInfo> changes,
            string targetChangelistName)
        {
            Workspaces.MoveToChangelist(wkInfo, changes.Select(c => c.Path), targetChangelistName);

            refreshableView.Refresh();
        }
    }
}
