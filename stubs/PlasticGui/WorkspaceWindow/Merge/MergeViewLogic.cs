// Stands in for the GUI library's merge view logic: calculates the merge off the UI thread and shows it, processes the merges (the chosen contributor or the merge tool), resolves directory conflicts, cancels, and refreshes when the workspace changed.
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using AppUiFramework.Help;
using PlasticGui.Help;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeViewLogic : IDisposable
    {
        public interface IMergeController
        {
            MergeSolvedFileConflicts SolvedFileConflicts { get; }
            ExplainMergeData ExplainMergeData { get; }
            MergeCalculation Merge { get; }
            bool IsShelvesetMerge();
            void SetMergeDialogParameters(MergeDialogParameters parameters);
            void Calculate();
            void SetCalculatedMerge(CalculatedMergeResult calculatedMergeResult);
        }

        public interface IGetWorkingBranch
        {
            BranchInfo GetWorkingBranchInfo(WorkspaceInfo wkInfo);
        }

        public class GetWorkingBranch : IGetWorkingBranch
        {
            public BranchInfo GetWorkingBranchInfo(WorkspaceInfo wkInfo)
            {
                return Plastic.API.GetWorkingBranch(wkInfo);
            }
        }

        public GuiHelp GuiHelp { get { return mGuiHelp; } }
        public EnumMergeType MergeType { get { return mMergeType; } }
        public bool IsProcessingMerge { get { return mbIsProcessingMerge; } }

        public MergeViewLogic(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            EnumMergeType mergeType,
            bool isIncomingMerge,
            IMergeController mergeController,
            IGetWorkingBranch getWorkingBranch,
            PlasticNotifier notifier,
            ShowIncomingChangesFrom from,
            MergeViewCheckedStateManager checkedStateManager,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IMergeViewLauncher mergeViewLauncher,
            IMergeView mergeView,
            INewChangesInWk newChangesInWk,
            IProgressControls progressControls,
            HelpPanel helpPanel,
            IApplyShelveReport applyShelveReport)
        {
            mWkInfo = wkInfo;
            mMergeType = mergeType;
            mbIsIncomingMerge = isIncomingMerge;
            mMergeController = mergeController;
            mNotifier = notifier;
            mCheckedStateManager = checkedStateManager;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mMergeView = mergeView;
            mNewChangesInWk = newChangesInWk;
            mProgressControls = progressControls;
            mHelpPanel = helpPanel;
        }

        /// <summary>
        /// Recalculates only when the workspace changed since the last look.
        /// </summary>
        public void AutoRefresh()
        {
            if (mbIsProcessingMerge || mMergeController.Merge == null || !mNewChangesInWk.Detected())
                return;

            Refresh();
        }

        public void Refresh()
        {
            if (mbIsProcessingMerge)
                return;

            if (mCheckedStateManager != null && mMergeController.Merge != null)
                mCheckedStateManager.Save(mMergeController.Merge.Tree);

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CalculatingMergeProgress));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    mMergeController.Calculate();
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        mMergeView.ShowMessage(null, waiter.Exception.Message, true);
                        return;
                    }

                    ShowMerge(false);
                });
        }

        public void CalculateMergeFromMergeResult(CalculatedMergeResult calculatedMergeResult)
        {
            mMergeController.SetCalculatedMerge(calculatedMergeResult);
            ShowMerge(false);
        }

        /// <summary>
        /// Runs off the UI thread, as the merge tool waits on it. Selected paths (from a
        /// menu) or checked paths (with check boxes) narrow what is processed. The merge
        /// finishes once no conflict is left pending.
        /// </summary>
        public void ProcessMerges(
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            GuiMessage.IGuiMessage guiMessage,
            List<string> selectedPaths,
            List<string> checkedPaths,
            MergeContributorType contributorType,
            IToolLauncher toolLauncher,
            bool enableFiltering,
            Action beforeProcessAction,
            Action afterProcessAction,
            Action mergeSuccessfullyFinished)
        {
            MergeCalculation merge = mMergeController.Merge;
            if (merge == null || mbIsProcessingMerge)
                return;

            bool isSelectionOnly = selectedPaths != null && selectedPaths.Count > 0;
            ICollection<string> onlyPaths = isSelectionOnly ? selectedPaths : checkedPaths;

            mbIsProcessingMerge = true;
            mNotifier.Reset();
            mMergeView.DisableResolveDirectoryConflictsControls();
            mMergeView.ShowCancelButton();
            if (beforeProcessAction != null)
                beforeProcessAction();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    merge.Process(mWkInfo, toolLauncher, contributorType,
                        merge.SolvedFileConflicts, onlyPaths);
                },
                delegate
                {
                    mbIsProcessingMerge = false;
                    mMergeView.HideCancelButton();
                    mMergeView.EnableResolveDirectoryConflictsControls();
                    if (afterProcessAction != null)
                        afterProcessAction();

                    if (waiter.Exception != null)
                    {
                        mMergeView.ShowMessage(null, waiter.Exception.Message, true);
                        return;
                    }

                    // Solving the selected conflicts leaves the rest of the merge to process.
                    bool hasFinished = !isSelectionOnly && IsFinished(merge);
                    if (mPendingChangesUpdater != null)
                        mPendingChangesUpdater.Update(DateTime.Now);
                    if (mbIsIncomingMerge && mIncomingChangesUpdater != null)
                        mIncomingChangesUpdater.Update(DateTime.Now);

                    mMergeView.UpdateSolvedFileConflicts(merge.SolvedFileConflicts);

                    if (!hasFinished)
                        return;

                    ShowMerge(true);
                    // Nothing is left to process once every conflict is solved.
                    mMergeView.DisableProcessMergesButton();
                    if (mergeSuccessfullyFinished != null)
                        mergeSuccessfullyFinished();
                });
        }

        public void ResolveDirectoryConflicts(List<DirectoryConflictResolutionData> resolutions)
        {
            MergeCalculation merge = mMergeController.Merge;
            if (merge == null)
                return;

            merge.ResolveDirectoryConflicts(mWkInfo, resolutions);

            if (mPendingChangesUpdater != null)
                mPendingChangesUpdater.Update(DateTime.Now);

            mMergeView.UpdateSolvedDirectoryConflicts();
        }

        public void Cancel()
        {
            mNotifier.RequestCancel();
        }

        public void ShowHelp()
        {
            if (mHelpPanel.IsVisible)
            {
                mHelpPanel.Hide();
                return;
            }

            PlasticGui.Help.ShowHelp.ForMergeView(mHelpPanel);
        }

        public void Dispose()
        {
        }

        void ShowMerge(bool mergeHasFinished)
        {
            MergeCalculation merge = mMergeController.Merge;

            if (mCheckedStateManager != null)
                mCheckedStateManager.Restore(merge.Tree);

            mMergeView.UpdateData(
                merge.Tree,
                mMergeController.ExplainMergeData,
                merge.SolvedFileConflicts,
                mbIsIncomingMerge,
                MergeTypeClassifier.IsMergeTo(mMergeType),
                mergeHasFinished);

            // Nothing to merge: the (empty) result is shown, and nothing is left to process.
            if (!merge.IsAlreadyMerged)
                return;

            mMergeView.ShowMessage(null, MergeViewTexts.GetMergeAlreadyProcessedMessage(), false);
            mMergeView.DisableProcessMergesButton();
        }

        static bool IsFinished(MergeCalculation merge)
        {
            return MergeChangesTreeParser.GetUnsolvedDirectoryConflictsCount(merge.Tree) == 0 &&
                MergeChangesTreeParser.GetUnsolvedFileConflictsCount(merge.Tree, merge.SolvedFileConflicts) == 0;
        }

        bool mbIsProcessingMerge;

        readonly GuiHelp mGuiHelp = GuiHelp.ForPlastic();
        readonly WorkspaceInfo mWkInfo;
        readonly EnumMergeType mMergeType;
        readonly bool mbIsIncomingMerge;
        readonly IMergeController mMergeController;
        readonly PlasticNotifier mNotifier;
        readonly MergeViewCheckedStateManager mCheckedStateManager;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IMergeView mMergeView;
        readonly INewChangesInWk mNewChangesInWk;
        readonly IProgressControls mProgressControls;
        readonly HelpPanel mHelpPanel;
    }
}
