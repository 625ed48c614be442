// Stand-in for the GUI library's shelved changes checker: on each update it looks for the shelve
// kept (by a shelve-and-switch) for the workspace's branch and tells the notice to show it or hide.
using System;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.CheckShelvedChanges;
using StandInServer;

namespace PlasticGui.WorkspaceWindow
{
    public class ShelvedChangesUpdater : IShelvedChangesUpdater
    {
        public ShelvedChangesUpdater(
            WorkspaceInfo wkInfo,
            IUpdateShelvedChangesNotification updateShelvedChanges)
        {
            mWkInfo = wkInfo;
            mUpdateShelvedChanges = updateShelvedChanges;
        }

        public void Start()
        {
            Update(DateTime.Now);
        }

        public void Stop()
        {
        }

        public void Update(DateTime lastUpdateTime)
        {
            RepositorySpec repSpec = null;
            ChangesetInfo shelve = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    repSpec = Workspaces.GetRepositorySpec(mWkInfo);
                    shelve = SwitchController.FindSwitchShelve(
                        Store.Load(repSpec), Workspaces.GetMetadata(mWkInfo).BranchName);
                },
                () =>
                {
                    if (waiter.Exception != null)
                        return;

                    if (shelve == null)
                    {
                        mUpdateShelvedChanges.Hide(mWkInfo);
                        return;
                    }

                    mUpdateShelvedChanges.Show(mWkInfo, repSpec, shelve);
                });
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IUpdateShelvedChangesNotification mUpdateShelvedChanges;
    }
}
