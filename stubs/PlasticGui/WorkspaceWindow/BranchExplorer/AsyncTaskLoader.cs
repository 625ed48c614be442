// Stand-in for the GUI library's loader of the issue tracker tasks linked to the branches the
// branch explorer draws: asked per branch, fetched in batches on the thread pool.
using System;
using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.Client.IssueTracker;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public class BranchRequest
    {
        public long BranchId { get; private set; }
        public string BranchName { get; private set; }

        public BranchRequest(long branchId, string branchName)
        {
            BranchId = branchId;
            BranchName = branchName;
        }
    }

    public class AsyncTaskLoader
    {
        public event Action TasksLoaded;

        public AsyncTaskLoader(
            RepositorySpec repSpec,
            Func<List<string>, Dictionary<string, PlasticTask>> fetchTasks,
            ExtensionWorkingMode workingMode)
        {
            mRepSpec = repSpec;
            mFetchTasks = fetchTasks;
        }

        public void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
            Clean();
        }

        public void Clean()
        {
            lock (mLock)
            {
                mTasks.Clear();
                mRequested.Clear();
            }
        }

        public void RequestTaskInfo(List<BranchRequest> branches)
        {
            List<string> toFetch = new List<string>();

            lock (mLock)
            {
                foreach (BranchRequest branch in branches)
                {
                    if (mRequested.Add(branch.BranchName))
                        toFetch.Add(branch.BranchName);
                }
            }

            if (toFetch.Count == 0)
                return;

            Dictionary<string, PlasticTask> fetched = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    fetched = mFetchTasks(toFetch);
                },
                delegate
                {
                    if (waiter.Exception != null || fetched == null)
                        return;

                    lock (mLock)
                    {
                        foreach (KeyValuePair<string, PlasticTask> task in fetched)
                            mTasks[task.Key] = task.Value;
                    }

                    if (TasksLoaded != null)
                        TasksLoaded();
                });
        }

        // The task's id and title, empty while unknown or with no task linked.
        public string GetTaskInfoForBranch(string branchName)
        {
            PlasticTask task;

            lock (mLock)
            {
                if (!mTasks.TryGetValue(branchName, out task) || task == null)
                    return string.Empty;
            }

            return string.IsNullOrEmpty(task.Title) ? task.Id : task.Id + " - " + task.Title;
        }

        RepositorySpec mRepSpec;

        readonly Func<List<string>, Dictionary<string, PlasticTask>> mFetchTasks;
        readonly object mLock = new object();
        readonly Dictionary<string, PlasticTask> mTasks = new Dictionary<string, PlasticTask>();
        readonly HashSet<string> mRequested = new HashSet<string>();
    }
}
