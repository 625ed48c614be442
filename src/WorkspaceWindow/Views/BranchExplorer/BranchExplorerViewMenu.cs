/*
 * Acts as the branch explorer's context menu and the handler of every operation in it. It
 * implements the branch, changeset and label menu interfaces itself and passes itself to the
 * shared query-view menus, so their items call back into this class. Each operation reads the
 * diagram's current selection through two objects: mSelection gives the drawn objects and their
 * layout data, and mSelectedObjectResolver gives the repository objects. It then forwards to one
 * of three operation objects built in the constructor, or to a dialog or window. The selection is
 * always checked branches first, then changesets, then labels, both when picking a menu and for
 * the main-menu actions. Row reordering writes the saved relayout list to the workspace
 * configuration and asks the view to recalculate the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;
using PlasticGui.WorkspaceWindow.Update;
using PlasticGui.WorkspaceWindow.Update.SwitchController;

using AppUiFramework.DataGrid;
using AppUiFramework.Exceptions;

using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Replication;
using PlasticAvalonia.WorkspaceWindow.Views.Update;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    /// <summary>
    /// Context menu of the branch explorer: the branches, changesets and labels menus of the
    /// query views, each built for the branch explorer, popped up for the kind of object selected.
    /// It runs their operations on the diagram's selection, and the main menu's actions.
    /// </summary>
    internal class BranchExplorerViewMenu :
        IBranchMenuOperations,
        IBranchExplorerBranchMenuOperations,
        IChangesetMenuOperations,
        IBranchExplorerChangesetMenuOperations,
        ILabelMenuOperations,
        BranchExplorerViewExternalToolsMenuOperations.ISelectionResolver
    {
        /// <summary>
        /// Every parameter is stored before the operation objects and menus are built, and the
        /// menus are built last because they receive this instance and the external tools
        /// operations.
        /// </summary>
        internal BranchExplorerViewMenu(
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            BranchExplorerView branchExplorerView,
            BranchExplorerViewer branchExplorerViewer,
            BranchExplorerSelection selection,
            BranchExplorerSelectedObjectResolver selectedObjectResolver,
            IProgressControls progressControls,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar)
        {
            mRestApi = restApi;
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mWindow = window;
            mBranchExplorerView = branchExplorerView;
            mBranchExplorerViewer = branchExplorerViewer;
            mSelection = selection;
            mSelectedObjectResolver = selectedObjectResolver;
            mProgressControls = progressControls;
            mGuiHelpEvents = guiHelpEvents;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mNotifyStatusBar = notifyStatusBar;

            // Each of the three operation objects gets its own report, questioner builders and
            // switch-and-shelve feature object, but they share the same progress controls and the
            // same pending, incoming and shelved changes updaters.
            mBranchOperations = new BranchOperations(
                wkInfo, window.WorkspacePanel.WorkspaceView,
                mergeViewLauncher, branchExplorerView, ViewType.BranchExplorerView,
                progressControls,
                new UpdateReport(window),
                new ApplyShelveReport(window),
                new ContinueWithPendingChangesQuestionerBuilder(window, switcher),
                new ShelvePendingChangesQuestionerBuilder(window),
                new ApplyShelveWithConflictsQuestionerBuilder(window),
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                new EnableSwitchAndShelveFeature(wkInfo, window.DialogHost));

            mChangesetOperations = new ChangesetOperations(
                wkInfo, window.WorkspacePanel.WorkspaceView,
                switcher, mergeViewLauncher,
                progressControls,
                new UpdateReport(window),
                new ApplyShelveReport(window),
                new ContinueWithPendingChangesQuestionerBuilder(window, switcher),
                new ShelvePendingChangesQuestionerBuilder(window),
                new ApplyShelveWithConflictsQuestionerBuilder(window),
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                openedCodeReviewWindows,
                new EnableSwitchAndShelveFeature(wkInfo, window.DialogHost));

            mLabelOperations = new LabelOperations(
                wkInfo, window.WorkspacePanel.WorkspaceView,
                mergeViewLauncher, branchExplorerView, ViewType.BranchExplorerView,
                progressControls,
                new UpdateReport(window),
                new ApplyShelveReport(window),
                new ContinueWithPendingChangesQuestionerBuilder(window, switcher),
                new ShelvePendingChangesQuestionerBuilder(window),
                new ApplyShelveWithConflictsQuestionerBuilder(window),
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                new EnableSwitchAndShelveFeature(wkInfo, window.DialogHost));

            // The external tools operations receive this instance as their ISelectionResolver, so
            // they read the same diagram selection as the rest of the menu.
            mExternalToolsMenuOperations = new BranchExplorerViewExternalToolsMenuOperations(
                wkInfo, repSpec, selection, this, progressControls);

            // This and the changesets menu get this instance twice, as the generic operations and
            // as the branch-explorer-specific ones.
            mBranchesMenu = BranchesViewMenu.BuildForBranchExplorer(
                this, this, mExternalToolsMenuOperations, wkInfo.IsTemporary);
            mChangesetsMenu = ChangesetsViewMenu.BuildForBranchExplorer(
                this, this, mExternalToolsMenuOperations, wkInfo.IsTemporary);
            // The labels menu has no branch-explorer-specific operations, so null stands in that
            // slot.
            mLabelsMenu = LabelsViewMenu.BuildForContextMenu(
                this, null, mExternalToolsMenuOperations, wkInfo.IsTemporary);
        }

        /// <summary>
        /// Only mRepSpec and the external tools operations hold the repository. The other operation
        /// objects are given mRepSpec on each call, so later actions act on the new repository.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
            mExternalToolsMenuOperations.UpdateRepositorySpec(repSpec);
        }

        /// <summary>
        /// Only the three menus are disposed. The operation objects and the collaborators passed in
        /// are not released here.
        /// </summary>
        internal void Dispose()
        {
            mBranchesMenu.Dispose();
            mChangesetsMenu.Dispose();
            mLabelsMenu.Dispose();
        }

        /// <summary>
        /// The menu of the kind of object selected: branches first, then changesets, then labels,
        /// the order the selection resolver counts them in.
        /// </summary>
        internal void Popup(Control control, Point point)
        {
            ProcessDataGridEvent.IPlasticContextMenu menu = GetMenuForSelection();

            if (menu == null)
                return;

            menu.Popup(control, point);
        }

        /// <summary>
        /// The key goes only to the menu of the first selected kind, in the same order as Popup.
        /// With nothing selected it is reported as unhandled.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (mSelection.HasSelectedBranches())
                return mBranchesMenu.ProcessKeyEvent(keyEvent);

            if (mSelection.HasSelectedChangesets())
                return mChangesetsMenu.ProcessKeyEvent(keyEvent);

            if (mSelection.HasSelectedLabels())
                return mLabelsMenu.ProcessKeyEvent(keyEvent);

            return false;
        }

        /// <summary>
        /// Double click: the diff of the single branch or changeset selected.
        /// </summary>
        internal void ExecuteDefaultAction()
        {
            // The default action needs exactly one selected object. A single label does nothing,
            // since only branches and changesets are checked below.
            if (mSelectedObjectResolver.GetSelectedObjectsCount() != 1)
                return;

            if (mSelection.HasSelectedBranches())
            {
                DiffBranch();
                return;
            }

            if (mSelection.HasSelectedChangesets())
                DiffChangeset();
        }

        internal void Merge()
        {
            if (mSelection.HasSelectedBranches())
            {
                MergeBranch();
                return;
            }

            if (mSelection.HasSelectedChangesets())
            {
                MergeChangeset();
                return;
            }

            if (mSelection.HasSelectedLabels())
                MergeLabel();
        }

        internal void CreateBranch()
        {
            if (mSelection.HasSelectedBranches())
            {
                ((IBranchMenuOperations)this).CreateBranch();
                return;
            }

            if (mSelection.HasSelectedChangesets())
            {
                CreateBranchFromChangeset();
                return;
            }

            if (mSelection.HasSelectedLabels())
                CreateBranchFromLabel();
        }

        /// <summary>
        /// A label on the changeset selected; with none selected, the create label dialog picks
        /// the changeset.
        /// </summary>
        internal void CreateLabel()
        {
            if (mSelection.HasSelectedChangesets())
            {
                LabelChangeset();
                return;
            }

            ((ILabelMenuOperations)this).CreateLabel();
        }

        internal void SwitchTo()
        {
            if (mSelection.HasSelectedBranches())
            {
                SwitchToBranch();
                return;
            }

            if (mSelection.HasSelectedChangesets())
            {
                SwitchToChangeset();
                return;
            }

            if (mSelection.HasSelectedLabels())
                SwitchToLabel();
        }

        /// <summary>
        /// A null from the resolver becomes an empty list. Otherwise the result is a new list, so
        /// the caller can change it without touching the resolver's result.
        /// </summary>
        List<RepObjectInfo> BranchExplorerViewExternalToolsMenuOperations.ISelectionResolver.ResolveSelectedObjects()
        {
            IList<RepObjectInfo> selected = mSelectedObjectResolver.GetSelectedObjects();
            return selected == null ? new List<RepObjectInfo>() : new List<RepObjectInfo>(selected);
        }

        // IBranchMenuOperations
        public int GetSelectedBranchesCount()
        {
            return mSelection.GetSelectedBranchesCount();
        }

        public BranchInfo GetSelectedBranch()
        {
            List<BranchInfo> branches = mSelectedObjectResolver.GetSelectedBranches();
            // With no branch selected this gives null. Callers pass that null on to the operations
            // unchecked.
            return branches.Count == 0 ? null : branches[0];
        }

        public BranchSelectionHiddenState GetSelectedBranchesHiddenState()
        {
            // Each flag turns on when at least one selected branch is in that state. For example,
            // two branches with one hidden set both flags and give Mixed.
            bool bAnyHidden = false;
            bool bAnyVisible = false;

            foreach (BranchDrawInfo branch in mSelection.GetSelectedBranches())
            {
                bAnyHidden |= branch.IsHidden;
                bAnyVisible |= !branch.IsHidden;
            }

            if (bAnyHidden && bAnyVisible)
                return BranchSelectionHiddenState.Mixed;

            // An empty selection leaves both flags false and counts as AllVisible.
            return bAnyHidden ?
                BranchSelectionHiddenState.AllHidden : BranchSelectionHiddenState.AllVisible;
        }

        /// <summary>
        /// In async void methods the try/catch is the only place their exceptions can be caught, so
        /// every awaited dialog in this class is wrapped and reports through ExceptionsHandler.
        /// </summary>
        async void IBranchMenuOperations.CreateBranch()
        {
            try
            {
                // The selected branch is read before the dialog opens, so it is the branch
                // selected when the menu item was chosen.
                BranchCreationData createBranchData = await CreateBranchDialog.
                    CreateBranchFromLastParentBranchChangesetAsync(
                        GlobalConfig.Instance, mRepSpec, GetSelectedBranch(),
                        mWindow, !mWkInfo.IsTemporary, null);

                mBranchOperations.CreateBranch(createBranchData, null, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public async void CreateTopLevelBranch()
        {
            try
            {
                BranchCreationData createBranchData = await CreateBranchDialog.
                    CreateTopLevelBranchAsync(
                        GlobalConfig.Instance, mRepSpec, GetSelectedBranch(),
                        mWindow, !mWkInfo.IsTemporary);

                mBranchOperations.CreateBranch(createBranchData, null, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void SwitchToBranch()
        {
            mBranchOperations.SwitchToBranch(mRepSpec, GetSelectedBranch(), null, null);
        }

        public void MergeBranch()
        {
            mBranchOperations.MergeBranch(mRepSpec, GetSelectedBranch());
        }

        public void CherrypickBranch()
        {
            mBranchOperations.CherrypickBranch(mRepSpec, GetSelectedBranch());
        }

        public async void MergeToBranch()
        {
            try
            {
                // Arguments are evaluated left to right, so the selected branch is read before the
                // destination dialog is awaited. The awaited destination is filled in last.
                mBranchOperations.MergeToBranch(
                    mRepSpec, GetSelectedBranch(),
                    await MergeToDestinationBranch.GetAsync(mRepSpec, mWindow, mGuiHelpEvents));
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void DiffBranch()
        {
            DiffWindow.Diff(
                BuildDiffParameters(GetSelectedBranch()),
                mWindow.WorkspacePanel.WorkspaceView, null);
        }

        public async void DiffWithAnotherBranch()
        {
            try
            {
                BranchInfo targetBranch = await BranchesExplorerDialog.AskForBranchAsync(
                    mWindow, string.Format("find branch on repository '{0}'", mRepSpec),
                    mGuiHelpEvents);

                // A null target means the user picked no branch, and no diff is opened.
                if (targetBranch == null)
                    return;

                // Unlike the dialog case above, the source branch is read after the dialog closes.
                // It is therefore whatever is selected at that moment.
                DiffWindow.DiffBranches(
                    mWkInfo, mRepSpec,
                    mWindow.WorkspacePanel.WorkspaceView,
                    mWindow.WorkspacePanel.WorkspaceView,
                    mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView,
                    mProgressControls,
                    GetSelectedBranch(), targetBranch);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void ViewChangesets()
        {
            DynamicViewHandler.ShowChangesetsDynamicView(
                mWkInfo, mWindow, mSwitcher, mMergeViewLauncher, mBranchExplorerView,
                "BranchExplorerView", GetSelectedBranch(), mRepSpec, mGuiHelpEvents,
                mOpenedCodeReviewWindows, mMergeRequestWindowLauncher,
                mPendingChangesUpdater, mIncomingChangesUpdater, mShelvedChangesUpdater,
                mWorkspaceModeNotificationUpdater, mNotifyStatusBar);
        }

        public void PushBranch()
        {
            ReplicationOperations.PushBranch(
                mRestApi, mWindow, mWindow.WorkspacePanel.WorkspaceView,
                mRepSpec, GetSelectedBranch(), mGuiHelpEvents);
        }

        public void PullBranch()
        {
            ReplicationOperations.PullBranch(
                mRestApi, mWindow, mWindow.WorkspacePanel.WorkspaceView,
                mRepSpec, GetSelectedBranch(), mGuiHelpEvents);
        }

        public void PullRemoteBranch()
        {
            ReplicationOperations.PullRemoteBranch(
                mRestApi, mWindow, mWindow.WorkspacePanel.WorkspaceView,
                mRepSpec, mGuiHelpEvents);
        }

        public void SyncWithGit()
        {
            ReplicationOperations.SyncWithGit(
                mWindow,
                mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                mRepSpec);
        }

        public async void RenameBranch()
        {
            try
            {
                BranchRenameData data = await RenameBranchDialog.RenameBranchAsync(
                    mWindow, mRepSpec, GetSelectedBranch());

                mBranchOperations.RenameBranch(data);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Hiding and unhiding act on the whole selection. Only an all-hidden selection is
        /// unhidden, and a mixed or all-visible one is hidden.
        /// </summary>
        public void HideUnhideBranch()
        {
            List<BranchInfo> branches = mSelectedObjectResolver.GetSelectedBranches();

            if (GetSelectedBranchesHiddenState() == BranchSelectionHiddenState.AllHidden)
            {
                mBranchOperations.UnhideBranch(GetRepositories(branches.Count), branches);
                return;
            }

            mBranchOperations.HideBranch(GetRepositories(branches.Count), branches, false, null);
        }

        public async void DeleteBranch()
        {
            try
            {
                List<BranchInfo> branches = mSelectedObjectResolver.GetSelectedBranches();

                // Nothing is deleted unless the confirmation dialog returns true.
                if (!await DeleteBranchDialog.UserConfirmsDelete(mWindow, branches))
                    return;

                // Branches and repositories are paired by position, with one copy of mRepSpec per
                // branch. The last argument is true unless every selected branch is hidden.
                mBranchOperations.DeleteBranch(
                    GetRepositories(branches.Count), branches, DeleteBranchOptions.None,
                    GetSelectedBranchesHiddenState() != BranchSelectionHiddenState.AllHidden);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void CreateCodeReview()
        {
            // A selected changeset takes precedence, so the review is created for it. Otherwise it
            // is created for the first selected branch.
            if (mSelection.HasSelectedChangesets())
            {
                mChangesetOperations.CreateCodeReview(
                    mRepSpec, GetSelectedChangeset(), mMergeRequestWindowLauncher);
                return;
            }

            mBranchOperations.CreateReview(mRepSpec, GetSelectedBranch(), mMergeRequestWindowLauncher);
        }

        public async void CreateMergeRequest()
        {
            try
            {
                MergeRequestCreationData data = await CreateMergeRequestDialog
                    .CreateMergeRequestAsync(
                        mWindow, mWkInfo, mRepSpec, GetSelectedBranch(),
                        mWindow.WorkspacePanel.WorkspaceView, mGuiHelpEvents,
                        mMergeRequestWindowLauncher);

                // A null result from the dialog means nothing is created.
                if (data == null)
                    return;

                mBranchOperations.CreateMergeRequest(mRepSpec, data, mMergeRequestWindowLauncher);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        // Of the selected branch or label.
        public void ViewPermissions()
        {
            PermissionsDialog.ShowPermissions(
                mRepSpec, mSelectedObjectResolver.GetFirstSelectedObject(), mRepSpec.Server,
                mGuiHelpEvents, mWindow, new PlasticGuiMessage(mWindow));
        }

        // IBranchExplorerBranchMenuOperations
        public void NavigateToBase()
        {
            // Only the first selected branch is used. A branch without a base changeset leaves the
            // selection unchanged.
            BranchDrawInfo branch = mSelection.GetSelectedBranches()[0];

            if (branch.BaseChangeset != null)
                mBranchExplorerViewer.SelectObject(branch.BaseChangeset);
        }

        public void FilterSelectedBranches()
        {
            // The two flags separate the three filters: false/false shows only the selected
            // branches, true/false adds related ones, and true/true also includes pending merges.
            mBranchExplorerView.FilterBySelectedBranches(
                mSelectedObjectResolver.GetSelectedBranches(), false, false);
        }

        public void FilterSelectedAndRelatedBranches()
        {
            mBranchExplorerView.FilterBySelectedBranches(
                mSelectedObjectResolver.GetSelectedBranches(), true, false);
        }

        public void FilterSelectedBranchesPendingMerges()
        {
            mBranchExplorerView.FilterBySelectedBranches(
                mSelectedObjectResolver.GetSelectedBranches(), true, true);
        }

        /// <summary>
        /// The four moves differ only in the target index they compute from the branch's current
        /// position. MoveSelectedBranch clamps it into range.
        /// </summary>
        public void MoveBranchUp()
        {
            MoveSelectedBranch(index => index - 1);
        }

        public void MoveBranchDown()
        {
            MoveSelectedBranch(index => index + 1);
        }

        public void MoveBranchTop()
        {
            MoveSelectedBranch(index => 0);
        }

        public void MoveBranchBottom()
        {
            // int.MaxValue is clamped to the list length, which puts the branch last.
            MoveSelectedBranch(index => int.MaxValue);
        }

        // The selected branches go back to their own rows.
        public void ClearBranchRelayout()
        {
            // Without a saved relayout there is nothing to clear, and the configuration is neither
            // saved nor recalculated.
            List<Guid> relayout = mBranchExplorerViewer.WorkspaceUIConfiguration.DisplayOptions.BranchRelayout;

            if (relayout == null)
                return;

            // Guids that are not in the saved list are ignored by Remove.
            foreach (BranchDrawInfo branch in mSelection.GetSelectedBranches())
                relayout.Remove(branch.Guid);

            SaveRelayout(relayout);
        }

        public void ResetRelayoutData()
        {
            // Saving null drops the whole custom order for every branch, not just the selected
            // ones.
            SaveRelayout(null);
        }

        // IChangesetMenuOperations
        public int GetSelectedChangesetsCount()
        {
            return mSelection.GetSelectedChangesetsCount();
        }

        public void DiffChangeset()
        {
            DiffWindow.Diff(
                BuildDiffParameters(GetSelectedChangeset()),
                mWindow.WorkspacePanel.WorkspaceView, null);
        }

        public async void DiffWithAnotherChangeset()
        {
            try
            {
                // The other changeset is asked for first, and the selected one is read after the
                // dialog closes.
                ChangesetInfo other = await ChangesetExplorerDialog.AskForChangesetAsync(
                    mWindow, mWkInfo, mRepSpec, mGuiHelpEvents);

                if (other == null)
                    return;

                DiffWindow.Diff(
                    BuildDiffParameters(GetSelectedChangeset(), other),
                    mWindow.WorkspacePanel.WorkspaceView, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void DiffSelectedChangesets()
        {
            // This uses the first two selected changesets, in the order the resolver returns them.
            List<ChangesetInfo> changesets = mSelectedObjectResolver.GetSelectedChangesets();

            DiffWindow.Diff(
                BuildDiffParameters(changesets[0], changesets[1]),
                mWindow.WorkspacePanel.WorkspaceView, null);
        }

        public void BrowseRepositoryOnChangeset()
        {
            DynamicViewHandler.ShowBrowseRepositoryView(
                mWkInfo, mWindow,
                mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                mRepSpec, mBranchExplorerView,
                GetSelectedChangeset().ChangesetId,
                "BranchExplorerView",
                mNotifyStatusBar);
        }

        /// <summary>
        /// This is the explicit interface method the changesets menu calls. It forwards to the same
        /// private method as the main-menu CreateBranch when changesets are selected.
        /// </summary>
        void IChangesetMenuOperations.CreateBranch()
        {
            CreateBranchFromChangeset();
        }


        public void SwitchToChangeset()
        {
            mChangesetOperations.SwitchToChangeset(mRepSpec, GetSelectedChangeset(), null, null);
        }

        public void MergeChangeset()
        {
            mChangesetOperations.MergeChangeset(mRepSpec, GetSelectedChangeset());
        }

        public void CherryPickChangeset()
        {
            mChangesetOperations.CherryPickChangeset(mRepSpec, GetSelectedChangeset());
        }

        public void SubtractiveChangeset()
        {
            mChangesetOperations.SubtractiveChangeset(mRepSpec, GetSelectedChangeset());
        }

        public void SubtractiveChangesetInterval()
        {
            // The interval is given by the first two selected changesets, in resolver order.
            List<ChangesetInfo> changesets = mSelectedObjectResolver.GetSelectedChangesets();
            mChangesetOperations.SubtractiveChangesetInterval(mRepSpec, changesets[0], changesets[1]);
        }

        public void CherryPickChangesetInterval()
        {
            List<ChangesetInfo> changesets = mSelectedObjectResolver.GetSelectedChangesets();
            mChangesetOperations.CherryPickChangesetInterval(mRepSpec, changesets[0], changesets[1]);
        }

        public async void MergeToChangeset()
        {
            try
            {
                mChangesetOperations.MergeToChangeset(
                    mRepSpec, GetSelectedChangeset(),
                    await MergeToDestinationBranch.GetAsync(mRepSpec, mWindow, mGuiHelpEvents));
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public async void MoveChangeset()
        {
            try
            {
                // The changeset is stored before the dialog opens, so the move uses the one
                // selected when the action started.
                ChangesetInfo changeset = GetSelectedChangeset();

                MoveChangesetsToBranchResult result =
                    await MoveChangesetsToBranchDialog.MoveChangesetsToBranchAsync(
                        mWindow, mWkInfo, mRepSpec, changeset, mGuiHelpEvents);

                // A false result means the dialog did not confirm, and nothing is moved.
                if (!result.Result)
                    return;

                mChangesetOperations.MoveChangeset(
                    mRepSpec, changeset, result.TargetBranch, null, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void DeleteChangeset()
        {
            mChangesetOperations.DeleteChangeset(mRepSpec, GetSelectedChangeset(), null, null);
        }

        // IBranchExplorerChangesetMenuOperations
        public void NavigateToParent()
        {
            // Only the first selected changeset is used. Without a parent the selection stays as
            // it is.
            ChangesetDrawInfo changeset = mSelection.GetSelectedChangesets()[0];

            if (changeset.Parent != null)
                mBranchExplorerViewer.SelectObject(changeset.Parent);
        }

        // ILabelMenuOperations
        public int GetSelectedLabelsCount()
        {
            return mSelection.GetSelectedLabelsCount();
        }

        /// <summary>
        /// The label dialog chooses the changeset itself and is not given the selection. The
        /// main-menu CreateLabel reaches it when no changeset is selected.
        /// </summary>
        async void ILabelMenuOperations.CreateLabel()
        {
            try
            {
                LabelCreationData labelCreationData =
                    await CreateLabelDialog.CreateLabelAsync(mWkInfo, mWindow, mGuiHelpEvents);

                mLabelOperations.CreateLabel(labelCreationData, null, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void ApplyLabelToWorkspace()
        {
            mLabelOperations.ApplyLabelToWorkspace(mRepSpec, GetSelectedLabel());
        }

        public void SwitchToLabel()
        {
            mLabelOperations.SwitchToLabel(mRepSpec, GetSelectedLabel(), null, null);
        }

        public void BrowseRepositoryOnLabel()
        {
            DynamicViewHandler.ShowBrowseRepositoryView(
                mWkInfo, mWindow,
                mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                mRepSpec, mBranchExplorerView,
                GetSelectedLabel().Changeset,
                "BranchExplorerView",
                mNotifyStatusBar);
        }

        public async void DiffWithAnotherLabel()
        {
            try
            {
                MarkerInfo other = await LabelExplorerDialog.AskForLabelAsync(
                    mWindow, mWkInfo, mRepSpec, mGuiHelpEvents);

                if (other == null)
                    return;

                DiffWindow.Diff(
                    BuildDiffParameters(GetSelectedLabel(), other),
                    mWindow.WorkspacePanel.WorkspaceView, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void DiffSelectedLabels()
        {
            // The first two selected labels become the source and destination of the diff.
            List<MarkerExtendedInfo> labels = mSelectedObjectResolver.GetSelectedLabels();

            DiffWindow.Diff(
                BuildDiffParameters(labels[0], labels[1]),
                mWindow.WorkspacePanel.WorkspaceView, null);
        }

        public void MergeLabel()
        {
            mLabelOperations.MergeLabel(mRepSpec, GetSelectedLabel());
        }

        public async void MergeToLabel()
        {
            try
            {
                mLabelOperations.MergeToLabel(
                    mRepSpec, GetSelectedLabel(),
                    await MergeToDestinationBranch.GetAsync(mRepSpec, mWindow, mGuiHelpEvents));
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The selected label is read before the dialog opens.
        /// </summary>
        public async void CreateBranchFromLabel()
        {
            try
            {
                BranchCreationData branchCreationData = await CreateBranchDialog.
                    CreateBranchFromLabelAsync(
                        GlobalConfig.Instance, mRepSpec, GetSelectedLabel(),
                        mWindow, !mWkInfo.IsTemporary);

                mLabelOperations.CreateBranchFromLabel(branchCreationData, null, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public async void RenameLabel()
        {
            try
            {
                LabelRenameData data = await RenameLabelDialog.RenameLabelAsync(
                    mRepSpec, GetSelectedLabel(), mWindow);

                mLabelOperations.RenameLabel(data);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void DeleteLabel()
        {
            // Labels and repositories are paired by position, with one copy of mRepSpec per label.
            List<MarkerExtendedInfo> labels = mSelectedObjectResolver.GetSelectedLabels();
            mLabelOperations.DeleteLabel(GetRepositories(labels.Count), labels);
        }

        /// <summary>
        /// This is shared by the changeset menu's CreateBranch and the main-menu CreateBranch. It
        /// creates a branch starting at the first selected changeset.
        /// </summary>
        async void CreateBranchFromChangeset()
        {
            try
            {
                BranchCreationData branchCreationData = await CreateBranchDialog.
                    CreateBranchFromChangesetAsync(
                        GlobalConfig.Instance, mRepSpec, GetSelectedChangeset(),
                        mWindow, !mWkInfo.IsTemporary);

                mChangesetOperations.CreateBranch(branchCreationData, null, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public async void LabelChangeset()
        {
            try
            {
                ChangesetLabelData changesetLabelData = await LabelChangesetDialog.LabelAsync(
                    mRepSpec, GetSelectedChangeset(), mWindow);

                mChangesetOperations.LabelChangeset(changesetLabelData);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The branches and changesets menus expose their popup through PlasticMenu. The labels
        /// menu is returned as it is.
        /// </summary>
        ProcessDataGridEvent.IPlasticContextMenu GetMenuForSelection()
        {
            if (mSelection.HasSelectedBranches())
                return mBranchesMenu.PlasticMenu;

            if (mSelection.HasSelectedChangesets())
                return mChangesetsMenu.PlasticMenu;

            if (mSelection.HasSelectedLabels())
                return mLabelsMenu;

            return null;
        }

        /// <summary>
        /// With no changeset selected this gives null.
        /// </summary>
        ChangesetInfo GetSelectedChangeset()
        {
            List<ChangesetInfo> changesets = mSelectedObjectResolver.GetSelectedChangesets();
            return changesets.Count == 0 ? null : changesets[0];
        }

        MarkerExtendedInfo GetSelectedLabel()
        {
            List<MarkerExtendedInfo> labels = mSelectedObjectResolver.GetSelectedLabels();
            return labels.Count == 0 ? null : labels[0];
        }

        /// <summary>
        /// The four overloads build the same parameters from the workspace view and its updaters
        /// and differ only in the object or pair being diffed.
        /// </summary>
        DiffWindowParameters BuildDiffParameters(BranchInfo branch)
        {
            WorkspaceView view = mWindow.WorkspacePanel.WorkspaceView;
            return DiffWindowParametersBuilder.Build(
                mWkInfo, mRepSpec, view, view.PendingChangesUpdater,
                view.IncomingChangesUpdater, view.ShelvedChangesUpdater, view, branch);
        }

        DiffWindowParameters BuildDiffParameters(ChangesetInfo changeset)
        {
            WorkspaceView view = mWindow.WorkspacePanel.WorkspaceView;
            return DiffWindowParametersBuilder.Build(
                mWkInfo, mRepSpec, view, view.PendingChangesUpdater,
                view.IncomingChangesUpdater, view.ShelvedChangesUpdater, view, changeset);
        }

        DiffWindowParameters BuildDiffParameters(ChangesetInfo source, ChangesetInfo destination)
        {
            WorkspaceView view = mWindow.WorkspacePanel.WorkspaceView;
            return DiffWindowParametersBuilder.Build(
                mWkInfo, mRepSpec, view, view.PendingChangesUpdater,
                view.IncomingChangesUpdater, view.ShelvedChangesUpdater, view, source, destination);
        }

        DiffWindowParameters BuildDiffParameters(MarkerInfo source, MarkerInfo destination)
        {
            WorkspaceView view = mWindow.WorkspacePanel.WorkspaceView;
            return DiffWindowParametersBuilder.Build(
                mWkInfo, mRepSpec, view, view.PendingChangesUpdater,
                view.IncomingChangesUpdater, view.ShelvedChangesUpdater, view, source, destination);
        }

        // The diagram shows one repository: each selected object is in it.
        List<RepositorySpec> GetRepositories(int count)
        {
            // The result has one entry per selected object, and every entry is the current
            // mRepSpec. A count of zero gives an empty list.
            return Enumerable.Repeat(mRepSpec, count).ToList();
        }

        /// <summary>
        /// Moves the selected branch to another row of the diagram: the rows as drawn, with the
        /// branch taken out and put back at the index the move gives, kept within the rows.
        /// </summary>
        void MoveSelectedBranch(Func<int, int> getNewIndex)
        {
            // Only the first selected branch is moved.
            BranchDrawInfo selected = mSelection.GetSelectedBranches()[0];

            // The current order is the drawn branches sorted by row, kept as guids because the
            // saved relayout is a list of guids.
            List<Guid> order = mBranchExplorerViewer.ExplorerLayout.BranchDraws
                .OrderBy(branch => branch.Row).Select(branch => branch.Guid).ToList();

            // The branch's index in the row order is what the move function works from.
            int index = order.IndexOf(selected.Guid);
            order.RemoveAt(index);
            // The insert index is clamped to 0 through the shortened list's length. For example,
            // with rows A,B,C,D and C selected at index 2, removing C gives A,B,D. Moving up
            // inserts at 1 to give A,C,B,D. Moving down from D at index 3 asks for 4, which is
            // clamped to 3, so D stays last.
            order.Insert(Math.Clamp(getNewIndex(index), 0, order.Count), selected.Guid);

            SaveRelayout(order);
        }

        void SaveRelayout(List<Guid> relayout)
        {
            WorkspaceUIConfiguration config = mBranchExplorerViewer.WorkspaceUIConfiguration;
            // The new order replaces the saved one outright. Null means no custom order.
            config.DisplayOptions.BranchRelayout = relayout;
            // The configuration is saved to the workspace before the layout is recalculated, so
            // the recalculation sees the new order.
            config.Save(mWkInfo);

            mBranchExplorerView.RecalculateLayout();
        }

        /// <summary>
        /// This is the only field that changes after construction. UpdateRepositorySpec replaces
        /// it, and every later action reads it.
        /// </summary>
        RepositorySpec mRepSpec;

        readonly IPlasticWebRestApi mRestApi;
        readonly WorkspaceInfo mWkInfo;
        readonly PlasticWindow mWindow;
        readonly BranchExplorerView mBranchExplorerView;
        readonly BranchExplorerViewer mBranchExplorerViewer;
        /// <summary>
        /// This gives the drawn objects, which carry hidden state, base, parent and guid.
        /// </summary>
        readonly BranchExplorerSelection mSelection;
        /// <summary>
        /// This gives the repository objects that the operations and dialogs take.
        /// </summary>
        readonly BranchExplorerSelectedObjectResolver mSelectedObjectResolver;
        readonly IProgressControls mProgressControls;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly MergeRequestWindowLauncher mMergeRequestWindowLauncher;
        readonly IViewSwitcher mSwitcher;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        readonly PendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly NotifyStatusBar mNotifyStatusBar;

        /// <summary>
        /// These run the actual repository operations. Each was built with its own report and
        /// questioner objects.
        /// </summary>
        readonly BranchOperations mBranchOperations;
        readonly ChangesetOperations mChangesetOperations;
        readonly LabelOperations mLabelOperations;
        readonly BranchExplorerViewExternalToolsMenuOperations mExternalToolsMenuOperations;

        /// <summary>
        /// These are built for the branch explorer, call back into this instance, and are disposed
        /// in Dispose.
        /// </summary>
        readonly BranchesViewMenu mBranchesMenu;
        readonly ChangesetsViewMenu mChangesetsMenu;
        readonly LabelsViewMenu mLabelsMenu;
    }
}
