// Stands in for the GUI library's merge explanation of one repository: the changesets that contribute to the merge.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public class RepositoryExplainMergeData
    {
        public RepositorySpec RepSpec { get; private set; }
        public long SrcCset { get; private set; }
        public long DstCset { get; private set; }
        public List<long> BaseCsets { get; private set; }

        public RepositoryExplainMergeData(
            RepositorySpec repSpec, long srcCset, long dstCset, List<long> baseCsets)
        {
            RepSpec = repSpec;
            SrcCset = srcCset;
            DstCset = dstCset;
            BaseCsets = baseCsets;
        }
    }
}
