// Stand-in for the GUI library's entire-branch mode of a review: the branch's differences, computed
// in the background on refresh and kept, shown when asked.
using System;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Type
{
    public class ExploreEntireBranch
    {
        public ExploreEntireBranch(
            RepositorySpec repSpec,
            ShowDiffsData showDiffsData,
            IShowDiffs showDiffs,
            Func<DiffViewObjectMetadata, ShowDiffsData> calculateShowDiffsData)
        {
            mRepSpec = repSpec;
            mShowDiffsData = showDiffsData;
            mShowDiffs = showDiffs;
            mCalculateShowDiffsData = calculateShowDiffsData;
        }

        // Computes the branch's differences again, and shows them when bShowDiffs is set.
        public void Refresh(
            DiffViewEntryDescriptor selectedItem,
            bool bShowDiffs,
            Action beforeCalculateBranchDiffs,
            Action afterCalculateBranchDiffs)
        {
            if (beforeCalculateBranchDiffs != null)
                beforeCalculateBranchDiffs();

            if (bShowDiffs)
                mShowDiffs.ShowWaitingAnimation();

            DiffViewObjectMetadata metadata = mShowDiffsData.Metadata;
            ShowDiffsData result = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    BranchInfo branch = (BranchInfo)metadata.RepObject;
                    DiffViewObjectMetadata current = new DiffViewObjectMetadata(
                        Plastic.API.GetBranchInfo(mRepSpec, branch.Name) ?? branch) { RepSpec = mRepSpec };
                    result = mCalculateShowDiffsData(current);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (bShowDiffs)
                        mShowDiffs.HideWaitingAnimation();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mShowDiffsData = result;

                    if (afterCalculateBranchDiffs != null)
                        afterCalculateBranchDiffs();

                    if (bShowDiffs)
                        mShowDiffs.For(mShowDiffsData, selectedItem, true, null);
                });
        }

        public void ShowLoadedDiffs(bool selectItem, Action afterUpdateDiffs)
        {
            if (mShowDiffsData.Diffs == null)
            {
                Refresh(null, true, null, afterUpdateDiffs);
                return;
            }

            mShowDiffs.For(mShowDiffsData, null, selectItem, afterUpdateDiffs);
        }

        ShowDiffsData mShowDiffsData;

        readonly RepositorySpec mRepSpec;
        readonly IShowDiffs mShowDiffs;
        readonly Func<DiffViewObjectMetadata, ShowDiffsData> mCalculateShowDiffsData;
    }
}
