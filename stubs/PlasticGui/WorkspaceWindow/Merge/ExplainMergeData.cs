// Stands in for the GUI library's merge explanation: the source, destination and ancestor changesets a merge diagram draws.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public class ExplainMergeData
    {
        public long SourceChangesetId { get; private set; }
        public long DestinationChangesetId { get; private set; }
        public long AncestorChangesetId { get; private set; }

        public ExplainMergeData()
            : this(-1, -1, -1)
        {
        }

        public ExplainMergeData(long sourceChangesetId, long destinationChangesetId, long ancestorChangesetId)
        {
            SourceChangesetId = sourceChangesetId;
            DestinationChangesetId = destinationChangesetId;
            AncestorChangesetId = ancestorChangesetId;
        }

        public bool IsEmpty()
        {
            return SourceChangesetId < 0 || AncestorChangesetId < 0;
        }
    }
}
