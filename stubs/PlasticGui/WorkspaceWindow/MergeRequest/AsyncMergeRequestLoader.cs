// Stand-in for the GUI library's background loader of the merge requests of branches: it asks the
// server for the reviews that target a branch and tells when they have arrived.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public class MergeRequestData
    {
        public ReviewInfo Info { get; private set; }
        public RepositorySpec RepSpec { get; private set; }
        public string OwnerUserName { get; set; }
        public string DestinationBranchName { get; set; }

        public MergeRequestData(ReviewInfo reviewInfo, RepositorySpec repSpec)
        {
            Info = reviewInfo;
            RepSpec = repSpec;
        }
    }

    public class AsyncMergeRequestLoader
    {
        public event Action MergeRequestsLoaded;
        public event Action MergeRequestsLoadFailed;

        // The error of the last load that failed; null once a load succeeds or the loader is
        // cleaned.
        public string LoadErrorMessage { get; private set; }

        public AsyncMergeRequestLoader(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        public void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
            Clean();
        }

        public void Clean()
        {
            lock (mLock)
                mMergeRequests.Clear();

            LoadErrorMessage = null;
        }

        public bool IsLoaded(long branchId)
        {
            lock (mLock)
                return mMergeRequests.TryGetValue(branchId, out List<MergeRequestData> result) && result != null;
        }

        public List<MergeRequestData> GetMergeRequests(long branchId)
        {
            lock (mLock)
            {
                List<MergeRequestData> result;
                return mMergeRequests.TryGetValue(branchId, out result) && result != null ?
                    result : new List<MergeRequestData>();
            }
        }

        // The status of the branch's first merge request; None when it has none loaded.
        public MergeRequestStatus GetMergeRequestStatusForBranch(long branchId)
        {
            List<MergeRequestData> mergeRequests = GetMergeRequests(branchId);

            return mergeRequests.Count == 0 ?
                MergeRequestStatus.None : mergeRequests[0].Info.MergeRequestStatus;
        }

        public int GetAdditionalMergeRequestsCount(long branchId)
        {
            return Math.Max(0, GetMergeRequests(branchId).Count - 1);
        }

        /// <summary>
        /// Asks once per branch until the loader is cleaned; the answer comes back on the UI thread.
        /// </summary>
        public void RequestMergeRequestsForBranch(long branchId)
        {
            RepositorySpec repSpec = mRepSpec;

            lock (mLock)
            {
                if (mMergeRequests.ContainsKey(branchId))
                    return;

                mMergeRequests[branchId] = null;
            }

            List<MergeRequestData> loaded = new List<MergeRequestData>();
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    QueryResult result = Plastic.API.FindQuery(
                        repSpec, string.Format("find review where targetid = {0}", branchId));

                    StandInServer.RepositoryData data = StandInServer.Store.Load(repSpec);

                    foreach (IList rows in result.Result)
                    {
                        foreach (ReviewInfo review in rows)
                        {
                            BranchInfo destination = data.Branches.FirstOrDefault(
                                b => b.Id == review.MergeDestinationBranchId);

                            loaded.Add(new MergeRequestData(review, repSpec)
                            {
                                OwnerUserName = Plastic.API.GetUserName(repSpec.Server, review.Owner),
                                DestinationBranchName = destination == null ? null : destination.Name
                            });
                        }
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        // Asked again once the error has been shown and the loader cleaned.
                        LoadErrorMessage = waiter.Exception.Message;
                        MergeRequestsLoadFailed?.Invoke();
                        return;
                    }

                    lock (mLock)
                        mMergeRequests[branchId] = loaded;

                    LoadErrorMessage = null;
                    MergeRequestsLoaded?.Invoke();
                });
        }

        RepositorySpec mRepSpec;

        readonly object mLock = new object();
        readonly Dictionary<long, List<MergeRequestData>> mMergeRequests =
            new Dictionary<long, List<MergeRequestData>>();
    }
}
