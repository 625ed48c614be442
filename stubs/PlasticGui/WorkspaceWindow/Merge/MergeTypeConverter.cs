// Stand-in for the GUI library's mapping of a pending merge link's type to the merge view's.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeTypeConverter
    {
        public static EnumMergeType TranslateMergeType(MergeType mergeType)
        {
            switch (mergeType)
            {
                case MergeType.CherryPick:
                    return EnumMergeType.ChangesetCherryPick;
                case MergeType.IntervalCherryPick:
                    return EnumMergeType.IntervalCherryPick;
                case MergeType.SubtractiveCherryPick:
                case MergeType.SubtractiveIntervalCherryPick:
                    return EnumMergeType.ChangesetSubtractive;
                default:
                    return EnumMergeType.Merge;
            }
        }
    }
}
