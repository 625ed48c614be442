// Stand-in for the GUI library's replication runner: replicates a batch of branches one after
// another on the thread pool, reporting each stage to the workspace window's progress panel and
// waiting for skip, retry or close after an error.
using System;
using System.Collections.Generic;

using Avalonia.Threading;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Replication
{
    public class ReplicationRunner : IReplicationOperation
    {
        public ReplicationRunner(IWorkspaceWindow window, bool bIsSkipAvailable)
        {
            mWindow = window;
            mbIsSkipAvailable = bIsSkipAvailable;
        }

        public void Replicate(List<BranchReplicationData> replicationDatas)
        {
            mReplicationDatas = replicationDatas;
            mCurrent = 0;

            mWindow.ShowReplicationProgress(this);
            ReplicateCurrent();
        }

        void IReplicationOperation.Cancel()
        {
            mbCancelled = true;
        }

        void IReplicationOperation.Skip()
        {
            mCurrent++;
            ReplicateCurrent();
        }

        void IReplicationOperation.Retry(BranchReplicationData replicationData)
        {
            mbCancelled = false;
            mReplicationDatas[mCurrent] = replicationData;
            ReplicateCurrent();
        }

        bool IReplicationOperation.IsSkipOptionAvailable()
        {
            return mbIsSkipAvailable && mCurrent < mReplicationDatas.Count - 1;
        }

        void ReplicateCurrent()
        {
            if (mbCancelled || mCurrent >= mReplicationDatas.Count)
            {
                Finish();
                return;
            }

            BranchReplicationData data = mReplicationDatas[mCurrent];
            int current = mCurrent + 1;
            int total = mReplicationDatas.Count;
            int introduced = 0;

            mWindow.RefreshReplicationProgress(
                data, new ReplicationStatus { Status = EnumReplicationStatus.connecting }, current, total);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    Report(data, EnumReplicationStatus.fetchingMetadata, current, total);

                    introduced = StandInServer.Replication.ReplicateBranch(
                        data.SourceRepSpec,
                        data.DestinationRepSpec,
                        data.GetBranchGuid(),
                        (data.FetchOptions & FetchOptions.FetchNoData) != FetchOptions.FetchNoData);

                    Report(data, EnumReplicationStatus.introducingData, current, total);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        mWindow.EndReplicationProgress(new ReplicationStatus
                        {
                            Status = EnumReplicationStatus.exception,
                            ErrorException = waiter.Exception
                        });
                        return;
                    }

                    mWindow.RefreshReplicationProgress(
                        data,
                        new ReplicationStatus
                        {
                            Status = EnumReplicationStatus.introducingData,
                            Progress = 100,
                            ChangesetsToIntroduce = introduced,
                            IntroducedChangesets = introduced
                        },
                        current,
                        total);

                    if (mbCancelled)
                    {
                        mWindow.EndReplicationProgress(new ReplicationStatus
                        {
                            Status = EnumReplicationStatus.exception,
                            ErrorException = new CmClientException("The replication was cancelled.")
                        });
                        return;
                    }

                    mCurrent++;
                    ReplicateCurrent();
                });
        }

        void Finish()
        {
            mWindow.EndReplicationProgress(null);
            mWindow.RefreshView(ViewType.BranchesView);
            mWindow.RefreshView(ViewType.BranchExplorerView);
        }

        void Report(BranchReplicationData data, EnumReplicationStatus status, int current, int total)
        {
            Dispatcher.UIThread.Post(() => mWindow.RefreshReplicationProgress(
                data, new ReplicationStatus { Status = status }, current, total));
        }

        List<BranchReplicationData> mReplicationDatas;
        int mCurrent;
        volatile bool mbCancelled;

        readonly IWorkspaceWindow mWindow;
        readonly bool mbIsSkipAvailable;
    }
}
