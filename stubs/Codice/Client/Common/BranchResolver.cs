// Stand-in for the client library's branch lookup by id, kept per repository while a window lives.
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class BranchResolver
    {
        public BranchInfo GetBranch(RepositorySpec repSpec, long branchId)
        {
            string key = repSpec + "#" + branchId;

            BranchInfo result;
            if (mBranches.TryGetValue(key, out result))
                return result;

            result = System.Linq.Enumerable.FirstOrDefault(
                StandInServer.Store.Load(repSpec).Branches, b => b.Id == branchId);
            mBranches[key] = result;
            return result;
        }

        readonly Dictionary<string, BranchInfo> mBranches = new Dictionary<string, BranchInfo>();
    }
}
