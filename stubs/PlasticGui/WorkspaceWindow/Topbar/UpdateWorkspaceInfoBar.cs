// Stands in for the GUI library's workspace info bar updater: the users (one per server profile),
// the panels it fills, and the fill of the workspace and working object of a workspace, read off
// the UI thread from the stand-in server.
using System;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public class UpdateWorkspaceInfoBar
    {
        public class UserInfo
        {
            public string UserName { get; set; }
            public bool IsAdmin { get; set; }
            public ServerProfile ServerProfile { get; set; }
        }

        public interface IWorkspaceInfoPanel
        {
            void UpdateInfo(string workspaceName, string workspacePath);
        }

        public interface IWorkingObjectInfoPanel
        {
            void UpdateInfo(string objectType, string objectName, string repositoryName, string serverName);
            void UpdateComment(string comment, bool bFailed);
        }

        public interface IUsersInfoPanel
        {
            void SetUsers(System.Collections.Generic.List<UserInfo> users);
        }

        public static void UpdateForWorkspace(
            WorkspaceInfo wkInfo,
            IWorkspaceInfoPanel workspaceInfoPanel,
            IWorkingObjectInfoPanel workingObjectInfoPanel)
        {
            workspaceInfoPanel.UpdateInfo(wkInfo.Name, wkInfo.ClientPath);

            RepositorySpec repSpec = null;
            PlasticGui.WorkingObjectInfo workingObject = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    repSpec = Workspaces.GetRepositorySpec(wkInfo);
                    workingObject = PlasticGui.WorkingObjectInfo.Calculate(wkInfo);
                },
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        workingObjectInfoPanel.UpdateComment(waiter.Exception.Message, true);
                        return;
                    }

                    bool bOnBranchHead = workingObject.BranchInfo != null &&
                        workingObject.BranchInfo.Changeset == workingObject.GetChangesetId();

                    workingObjectInfoPanel.UpdateInfo(
                        PlasticLocalization.GetString(bOnBranchHead ?
                            PlasticLocalization.Name.LabelObjectTypeBranch :
                            PlasticLocalization.Name.LabelObjectTypeChangeset),
                        bOnBranchHead ?
                            workingObject.BranchInfo.Name :
                            workingObject.GetChangesetId().ToString(),
                        repSpec.Name,
                        repSpec.Server);

                    workingObjectInfoPanel.UpdateComment(
                        workingObject.ChangesetInfo == null ? null : workingObject.ChangesetInfo.Comment,
                        false);
                });
        }
    }
}
