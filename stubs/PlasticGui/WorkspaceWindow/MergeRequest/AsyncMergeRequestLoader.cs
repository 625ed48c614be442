// Stand-in for the GUI library's background loader of the merge requests of branches: it asks the
// server for the reviews that target a branch and tells when they have arrived.
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public class MergeRequestData
    {
        public ReviewInfo Info { get; private set; }
        public RepositorySpec RepSpec { get; private set; }

        public MergeRequestData(ReviewInfo reviewInfo, RepositorySpec repSpec)
        {
            Info = reviewInfo;
            RepSpec = repSpec;
        }
    }

    public class AsyncMergeRequestLoader
    {
        public event Action MergeRequestsLoaded;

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

                    foreach (IList rows in result.Result)
                    {
                        foreach (ReviewInfo review in rows)
                            loaded.Add(new MergeRequestData(review, repSpec));
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    lock (mLock)
                        mMergeRequests[branchId] = waiter.Exception == null ? loaded : null;

                    if (waiter.Exception == null && MergeRequestsLoaded != null)
                        MergeRequestsLoaded();
                });
        }

        RepositorySpec mRepSpec;

        readonly object mLock = new object();
        readonly Dictionary<long, List<MergeRequestData>> mMergeRequests =
            new Dictionary<long, List<MergeRequestData>>();
    }
}
