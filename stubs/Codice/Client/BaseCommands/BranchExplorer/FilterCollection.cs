// Stand-in for the client library's branch explorer filters: the branches the inclusion rules
// keep (all when null) and the ones the exclusion rules take out.
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer
{
    public class FilterCollection
    {
        public HashSet<long> IncludedBranchIds { get; set; }
        public HashSet<long> ExcludedBranchIds { get; set; } = new HashSet<long>();

        public bool IsVisible(long branchId)
        {
            if (ExcludedBranchIds.Contains(branchId))
                return false;

            return IncludedBranchIds == null || IncludedBranchIds.Contains(branchId);
        }
    }
}
