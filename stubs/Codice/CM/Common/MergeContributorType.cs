// Stands in for the client library's merge contributors: what a merge takes; the spellings callers use share values.
namespace Codice.CM.Common
{
    public enum MergeContributorType
    {
        Both,
        Source,
        Destination,
        Merge = Both,
        Src = Source,
        Dst = Destination
    }
}
