// Stand-in for the GUI library's excluded branches of a sync target: excluding and including
// branches, and reading their details from the repositories through the thread waiter.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using PlasticGui.WorkspaceWindow.Sync.Details;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Sync
{
    public class ExcludedBranchesToCalculate
    {
        public SyncReplicationTarget Destination { get; set; }
        public List<ExcludedBranch> ExcludedBranches { get; set; } = new List<ExcludedBranch>();
        public string Error { get; set; }
    }

    public class ExcludedBranchesCalculator
    {
        public List<ExcludedBranch> AddExcludeBranches(
            SyncReplicationTarget target, List<PendingBranch> pendingBranches)
        {
            List<ExcludedBranch> result = new List<ExcludedBranch>();

            foreach (PendingBranch pending in pendingBranches)
            {
                if (target.ExcludedBranches.Contains(pending.Branch.GUID))
                    continue;

                target.ExcludedBranches.Add(pending.Branch.GUID);
                result.Add(new ExcludedBranch(pending.Branch, pending.Repository));
            }

            return result;
        }

        public void IncludeBranches(SyncReplicationTarget target, List<ExcludedBranch> excludedBranches)
        {
            foreach (ExcludedBranch excluded in excludedBranches)
                target.ExcludedBranches.Remove(excluded.Branch.GUID);
        }

        public int GetNumExcludedBranches(SyncReplicationTarget target)
        {
            return target.ExcludedBranches.Count;
        }

        public void Launch(SyncReplicationTarget target)
        {
            ExcludedBranchesToCalculate item = new ExcludedBranchesToCalculate { Destination = target };
            List<Guid> guids = target.ExcludedBranches.ToList();

            lock (mLock)
                mRunning++;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    foreach (RepositorySpec repSpec in new[] { target.SyncReplicationSource.Repository, target.Repository })
                    {
                        foreach (BranchInfo branch in Store.Load(repSpec).Branches.Where(b => guids.Contains(b.GUID)))
                        {
                            if (!item.ExcludedBranches.Any(e => e.Branch.GUID == branch.GUID))
                                item.ExcludedBranches.Add(new ExcludedBranch(branch, repSpec));
                        }
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                        item.Error = waiter.Exception.Message;

                    lock (mLock)
                    {
                        mRunning--;
                        mCalculated.Add(item);
                    }
                });
        }

        public List<ExcludedBranchesToCalculate> GetCalculatedExcludedBranches()
        {
            lock (mLock)
            {
                List<ExcludedBranchesToCalculate> result = mCalculated.ToList();
                mCalculated.Clear();
                return result;
            }
        }

        public int GetRunningCalculateOperations()
        {
            lock (mLock)
                return mRunning;
        }

        public bool HasCalculatedExcludedBranches()
        {
            lock (mLock)
                return mCalculated.Count > 0;
        }

        int mRunning;
        readonly List<ExcludedBranchesToCalculate> mCalculated = new List<ExcludedBranchesToCalculate>();
        readonly object mLock = new object();
    }
}
