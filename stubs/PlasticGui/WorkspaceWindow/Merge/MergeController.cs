// Stands in for the GUI library's merge controller: what a merge view merges (an object, an interval from an ancestor, or a merge already calculated) over the stand-in server's merge calculation.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeController : MergeViewLogic.IMergeController
    {
        public MergeSolvedFileConflicts SolvedFileConflicts
        {
            get { return mMerge == null ? null : mMerge.SolvedFileConflicts; }
        }

        public ExplainMergeData ExplainMergeData
        {
            get
            {
                if (mMerge == null)
                    return new ExplainMergeData();
                return new ExplainMergeData(
                    mMerge.RepSpec, mMerge.SourceChangesetId, mMerge.DestinationChangesetId, mMerge.AncestorChangesetId);
            }
        }

        public MergeCalculation Merge { get { return mMerge; } }

        public MergeController(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType,
            bool isIncomingMerge,
            PlasticNotifier notifier)
        {
            mWkInfo = wkInfo;
            mObjectInfo = objectInfo;
            mAncestorChangesetInfo = ancestorChangesetInfo;
            mMergeType = mergeType;
            mNotifier = notifier;
        }

        public bool IsShelvesetMerge()
        {
            return mMergeType == EnumMergeType.MergeShelve;
        }

        public void SetMergeDialogParameters(MergeDialogParameters parameters)
        {
            mParameters = parameters;
        }

        public void Calculate()
        {
            mNotifier.Reset();
            mMerge = MergeCalculation.FromObject(
                mWkInfo, mObjectInfo, mAncestorChangesetInfo, mParameters);
        }

        public void SetCalculatedMerge(CalculatedMergeResult calculatedMergeResult)
        {
            mMerge = calculatedMergeResult.Merge;
        }

        MergeCalculation mMerge;
        MergeDialogParameters mParameters;

        readonly WorkspaceInfo mWkInfo;
        readonly ObjectInfo mObjectInfo;
        readonly ObjectInfo mAncestorChangesetInfo;
        readonly EnumMergeType mMergeType;
        readonly PlasticNotifier mNotifier;
    }
}
