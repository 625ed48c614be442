// Stand-in for the client library's merge link a workspace keeps until its next checkin.
namespace Codice.CM.Common.Merge
{
    public class PendingMergeLink
    {
        public long SourceChangesetId { get; set; }
        public string MergeType { get; set; }
    }
}
