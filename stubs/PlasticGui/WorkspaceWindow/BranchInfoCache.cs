// Stand-in for the GUI library's cache of branches read by id, per repository.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow
{
    public static class BranchInfoCache
    {
        public static BranchInfo GetBranch(RepositorySpec repSpec, long branchId)
        {
            string key = GetKey(repSpec, branchId);

            lock (mBranches)
            {
                BranchInfo cached;
                if (mBranches.TryGetValue(key, out cached))
                    return cached;
            }

            BranchInfo result = Plastic.API.GetBranchInfo(
                Plastic.API.GetRepositoryInfo(repSpec), branchId);

            lock (mBranches)
                mBranches[key] = result;

            return result;
        }

        /// <summary>
        /// Answers only from the cache, without asking the server.
        /// </summary>
        public static bool TryGetBranchName(RepositorySpec repSpec, long branchId, out string branchName)
        {
            lock (mBranches)
            {
                BranchInfo cached;
                branchName = mBranches.TryGetValue(GetKey(repSpec, branchId), out cached) && cached != null ?
                    cached.Name : null;

                if (branchName == null && !mBranches.ContainsKey(GetKey(repSpec, branchId)))
                    mQueued[GetKey(repSpec, branchId)] = new KeyValuePair<RepositorySpec, long>(repSpec, branchId);

                return branchName != null;
            }
        }

        /// <summary>
        /// Asks the server for the branches the cache missed; call it off the UI thread.
        /// </summary>
        public static void LoadQueuedBranches()
        {
            List<KeyValuePair<RepositorySpec, long>> queued;

            lock (mBranches)
            {
                queued = new List<KeyValuePair<RepositorySpec, long>>(mQueued.Values);
                mQueued.Clear();
            }

            foreach (KeyValuePair<RepositorySpec, long> branch in queued)
                GetBranch(branch.Key, branch.Value);
        }

        internal static void Put(RepositorySpec repSpec, IEnumerable<BranchInfo> branches)
        {
            lock (mBranches)
            {
                foreach (BranchInfo branch in branches)
                    mBranches[GetKey(repSpec, branch.Id)] = branch;
            }
        }

        public static void ClearCache()
        {
            lock (mBranches)
                mBranches.Clear();
        }

        static string GetKey(RepositorySpec repSpec, long branchId)
        {
            return repSpec.ToString() + "#" + branchId;
        }

        static readonly Dictionary<string, BranchInfo> mBranches = new Dictionary<string, BranchInfo>();
        static readonly Dictionary<string, KeyValuePair<RepositorySpec, long>> mQueued =
            new Dictionary<string, KeyValuePair<RepositorySpec, long>>();
    }
}
