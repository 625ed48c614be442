// Stand-in for the GUI library's lock operations: list, release (a held lock stays retained until
// its changes reach the main branch) and remove locks in the stand-in server.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Locks
{
    public interface ILockMenuOperations
    {
        List<LockInfo.LockStatus> GetSelectedLocksStatus();
        void ReleaseLocks();
        void RemoveLocks();
    }

    [Flags]
    public enum LockMenuOperations
    {
        None = 0,
        Release = 1,
        Remove = 2
    }

    public static class LockMenuUpdater
    {
        // Any selection can be removed; only held locks can be released.
        public static LockMenuOperations GetAvailableMenuOperations(List<LockInfo.LockStatus> selected)
        {
            if (selected.Count == 0)
                return LockMenuOperations.None;

            LockMenuOperations result = LockMenuOperations.Remove;

            if (selected.All(status => status == LockInfo.LockStatus.Locked))
                result |= LockMenuOperations.Release;

            return result;
        }
    }

    public static class LockOperations
    {
        public static List<LockInfo> GetLocks(RepositorySpec repSpec)
        {
            return Store.Load(repSpec).Locks.Select(l => new LockInfo
            {
                Path = l.Path,
                Owner = l.Owner,
                BranchName = l.BranchName,
                WorkspaceName = l.WorkspaceName,
                Date = l.Date,
                Status = l.Status == LockInfo.LockStatus.Retained.ToString()
                    ? LockInfo.LockStatus.Retained : LockInfo.LockStatus.Locked
            }).ToList();
        }

        public static void ReleaseLocks(
            RepositorySpec repSpec,
            List<LockInfo> locks,
            IRefreshableView locksView,
            IRefreshView refreshView,
            IProgressControls progressControls,
            Action afterOperationDelegate)
        {
            Run(repSpec, locks, locksView, progressControls, afterOperationDelegate,
                (data, paths) =>
                {
                    foreach (LockData lockData in data.Locks.Where(l => paths.Contains(l.Path)))
                        lockData.Status = LockInfo.LockStatus.Retained.ToString();
                });
        }

        public static void RemoveLocks(
            RepositorySpec repSpec,
            List<LockInfo> locks,
            IRefreshableView locksView,
            IRefreshView refreshView,
            IProgressControls progressControls,
            Action afterOperationDelegate)
        {
            Run(repSpec, locks, locksView, progressControls, afterOperationDelegate,
                (data, paths) => data.Locks.RemoveAll(l => paths.Contains(l.Path)));
        }

        static void Run(
            RepositorySpec repSpec,
            List<LockInfo> locks,
            IRefreshableView locksView,
            IProgressControls progressControls,
            Action afterOperationDelegate,
            Action<RepositoryData, HashSet<string>> change)
        {
            HashSet<string> paths = new HashSet<string>(locks.Select(l => l.Path));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    Store.Update(repSpec, data =>
                    {
                        change(data, paths);
                        return paths.Count;
                    });
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    locksView.Refresh();

                    if (afterOperationDelegate != null)
                        afterOperationDelegate();
                });
        }
    }
}
