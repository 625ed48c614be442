// Stands in for the client library's merge types: a merge, a cherry pick, an interval merge or cherry pick, a subtractive merge, a shelve, the incoming changes of an update, a merge to a branch without a workspace.
namespace Codice.CM.Common
{
    public enum EnumMergeType
    {
        Merge,
        ChangesetCherryPick,
        IntervalCherryPick,
        IntervalMerge,
        ChangesetSubtractive,
        MergeShelve,
        IncomingMerge,
        MergeTo
    }
}
