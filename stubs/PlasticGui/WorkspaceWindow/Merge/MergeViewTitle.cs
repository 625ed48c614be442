// Stands in for the GUI library's merge view title: what merges (a branch, a changeset, a label, or an interval from an ancestor) by kind.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeViewTitle
    {
        public static string Get(ObjectInfo objectInfo, ObjectInfo ancestorChangesetInfo, EnumMergeType mergeType)
        {
            // a shelve comes as a changeset of its own numbers
            string source = mergeType == EnumMergeType.MergeShelve && objectInfo is ChangesetInfo ?
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffShelveTitle, ((ChangesetInfo)objectInfo).ChangesetId) :
                GetName(objectInfo);

            // a merge request's branch comes with its destination branch, which is no interval
            if (ancestorChangesetInfo is ChangesetInfo)
                source = GetName(ancestorChangesetInfo) + " - " + source;

            return PlasticLocalization.GetString(GetTitleName(mergeType), source);
        }

        static PlasticLocalization.Name GetTitleName(EnumMergeType mergeType)
        {
            switch (mergeType)
            {
                case EnumMergeType.ChangesetCherryPick:
                case EnumMergeType.IntervalCherryPick:
                    return PlasticLocalization.Name.CherryPickViewTitle;
                case EnumMergeType.ChangesetSubtractive:
                    return PlasticLocalization.Name.SubtractiveMergeViewTitle;
                case EnumMergeType.IncomingMerge:
                    return PlasticLocalization.Name.IncomingChangesMergeViewTitle;
                default:
                    return PlasticLocalization.Name.MergeFromViewTitle;
            }
        }

        static string GetName(ObjectInfo objectInfo)
        {
            if (objectInfo is BranchInfo)
                return ((BranchInfo)objectInfo).Name;
            if (objectInfo is MarkerInfo)
                return ((MarkerInfo)objectInfo).Name;
            if (objectInfo is ChangesetInfo)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffChangesetTitle, ((ChangesetInfo)objectInfo).ChangesetId);
            return string.Empty;
        }
    }
}
