// Stand-in for the client library's kinds of merge link between two changesets.
namespace Codice.CM.Common
{
    public enum MergeType
    {
        Merge,
        CherryPick,
        IntervalCherryPick,
        SubtractiveCherryPick,
        SubtractiveIntervalCherryPick
    }
}
