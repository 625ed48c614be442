// Stands in for the GUI library's contract of whoever opens the merge view: merge from an object, from an interval, or a merge already calculated.
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui
{
    public interface IMergeViewLauncher
    {
        IMergeView MergeFrom(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            EnumMergeType mergeType,
            bool showDiscardChangesButton);

        IMergeView MergeFrom(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            EnumMergeType mergeType,
            ShowIncomingChangesFrom from,
            bool showDiscardChangesButton);

        IMergeView MergeFromInterval(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType,
            bool showDiscardChangesButton);

        IMergeView FromCalculatedMerge(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            EnumMergeType mergeType,
            CalculatedMergeResult calculatedMergeResult,
            bool showDiscardChangesButton);
    }
}
