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
                return branchName != null;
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
    }
}
