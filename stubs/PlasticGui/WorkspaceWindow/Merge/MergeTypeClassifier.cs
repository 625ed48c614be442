// Stands in for the GUI library's merge type questions: incoming changes of an update, a merge to a branch.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeTypeClassifier
    {
        public static bool IsIncomingMerge(EnumMergeType mergeType)
        {
            return mergeType == EnumMergeType.IncomingMerge;
        }

        public static bool IsMergeTo(EnumMergeType mergeType)
        {
            return mergeType == EnumMergeType.MergeTo;
        }
    }
}
