// Stands in for the GUI library's merge explanation: per repository, the source, destination and base changesets a merge diagram draws.
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.BranchExplorer;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class ExplainMergeData
    {
        public List<RepositoryExplainMergeData> RepositoryExplainMergeDataList { get; private set; }

        public ExplainMergeData()
        {
            RepositoryExplainMergeDataList = new List<RepositoryExplainMergeData>();
        }

        public ExplainMergeData(
            RepositorySpec repSpec,
            long sourceChangesetId,
            long destinationChangesetId,
            long ancestorChangesetId)
            : this()
        {
            if (sourceChangesetId < 0 || ancestorChangesetId < 0)
                return;

            RepositoryExplainMergeDataList.Add(new RepositoryExplainMergeData(
                repSpec, sourceChangesetId, destinationChangesetId,
                new List<long> { ancestorChangesetId }));
        }

        public bool IsEmpty()
        {
            return RepositoryExplainMergeDataList.Count == 0;
        }

        public int GetMaxNumberOfBases()
        {
            int result = 0;
            foreach (RepositoryExplainMergeData data in RepositoryExplainMergeDataList)
                result = System.Math.Max(result, data.BaseCsets.Count);
            return result;
        }
    }
}
