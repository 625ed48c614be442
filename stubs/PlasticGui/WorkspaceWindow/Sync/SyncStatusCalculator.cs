// Stand-in for the GUI library's sync status calculation: through the thread waiter, which
// branches of a source repository a target lacks (outgoing), which of the target the source lacks
// (incoming), and the ones changed on both sides; results are collected by polling.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Sync
{
    public class PendingBranch
    {
        public BranchInfo Branch { get; set; }
        public RepositorySpec Repository { get; set; }
        public bool IsOutgoing { get; set; }
    }

    public class ReplicationSyncStatus
    {
        public List<PendingBranch> OutgoingBranches { get; } = new List<PendingBranch>();
        public List<PendingBranch> IncomingBranches { get; } = new List<PendingBranch>();
    }

    public static class ClassifyBranches
    {
        // Incoming changed branches are the ones pending both ways: their GUID is in both lists.
        public static void ForReplicationSyncStatus(
            ReplicationSyncStatus status,
            out List<PendingBranch> outgoingBranches,
            out List<PendingBranch> incomingBranches,
            out List<PendingBranch> incomingChangedBranches)
        {
            outgoingBranches = status.OutgoingBranches.ToList();
            incomingBranches = status.IncomingBranches.ToList();

            HashSet<Guid> outgoing = new HashSet<Guid>(outgoingBranches.Select(b => b.Branch.GUID));
            incomingChangedBranches = incomingBranches.Where(b => outgoing.Contains(b.Branch.GUID)).ToList();
        }
    }

    public class SyncStatusToCalculate
    {
        public SyncReplicationSource Source { get; set; }
        public SyncReplicationTarget Destination { get; set; }
        public ReplicationSyncStatus ReplicationSyncStatus { get; set; }
        public string Error { get; set; }
    }

    public class SyncStatusCalculator
    {
        public void Launch(SyncReplicationSource source, SyncReplicationTarget target)
        {
            SyncStatusToCalculate item = new SyncStatusToCalculate { Source = source, Destination = target };

            lock (mLock)
                mRunning++;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    item.ReplicationSyncStatus = Calculate(source.Repository, target.Repository, target.ExcludedBranches);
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

        public List<SyncStatusToCalculate> GetCalculatedSyncs()
        {
            lock (mLock)
            {
                List<SyncStatusToCalculate> result = mCalculated.ToList();
                mCalculated.Clear();
                return result;
            }
        }

        public int GetRunningCalculateOperations()
        {
            lock (mLock)
                return mRunning;
        }

        public bool HasCalculatedSyncs()
        {
            lock (mLock)
                return mCalculated.Count > 0;
        }

        static ReplicationSyncStatus Calculate(
            RepositorySpec source, RepositorySpec target, List<Guid> excluded)
        {
            RepositoryData sourceData = Store.Load(source);
            RepositoryData targetData = Store.Load(target);
            ReplicationSyncStatus result = new ReplicationSyncStatus();

            foreach (BranchInfo branch in sourceData.Branches.Where(b => !excluded.Contains(b.GUID)))
            {
                if (StandInServer.Replication.HasPendingChangesets(sourceData, branch, targetData))
                    result.OutgoingBranches.Add(new PendingBranch { Branch = branch, Repository = source, IsOutgoing = true });
            }

            foreach (BranchInfo branch in targetData.Branches.Where(b => !excluded.Contains(b.GUID)))
            {
                if (StandInServer.Replication.HasPendingChangesets(targetData, branch, sourceData))
                    result.IncomingBranches.Add(new PendingBranch { Branch = branch, Repository = target });
            }

            return result;
        }

        int mRunning;
        readonly List<SyncStatusToCalculate> mCalculated = new List<SyncStatusToCalculate>();
        readonly object mLock = new object();
    }
}
