// Stand-in for the client library's branch cache: branches by id, read from the stand-in server
// once per repository and id.
using System.Collections.Concurrent;

using Codice.CM.Common;

namespace Codice.CM.Client.Gui
{
    public static class BranchCache
    {
        public static BranchInfo GetBranch(RepositoryInfo repInfo, long branchId)
        {
            return mBranches.GetOrAdd(
                repInfo.GUID + ":" + branchId,
                key => PlasticGui.Plastic.API.GetBranchInfo(repInfo, branchId));
        }

        static readonly ConcurrentDictionary<string, BranchInfo> mBranches =
            new ConcurrentDictionary<string, BranchInfo>();
    }
}
