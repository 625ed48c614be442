/*
 * Builds the branch context menu used both for right-click and for keyboard shortcuts, in two
 * variants: one for the branches list view and one for the branch explorer. Which factory is
 * called decides the variant, because it decides which operation interfaces are null. The
 * constructor creates every item once, wires each click to a handler that forwards to an
 * operations interface, and assembles the items into mMenu; some entries are added only when the
 * variant or the configuration allows. Before the menu opens, and before a shortcut is dispatched,
 * UpdateMenuItems re-reads the current selection and enables, relabels or shows items to match.
 * Dispose detaches the click handlers and disposes the external tools submenu.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExternalTools;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using AppUiFramework.DataGrid;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    /// <summary>
    /// One instance owns one ContextMenu. The nullable operation fields decide which optional
    /// entries exist, and UpdateMenuItems checks for null or for the variant before touching those
    /// entries.
    /// </summary>
    internal class BranchesViewMenu : ProcessDataGridEvent.IPlasticContextMenu
    {
        /// <summary>
        /// The menu is created in the constructor, so this is not null once construction finishes.
        /// </summary>
        internal ContextMenu Menu { get { return mMenu; } }
        /// <summary>
        /// Popup is implemented explicitly, so callers can reach it only through the interface;
        /// this property returns the same instance typed as that interface.
        /// </summary>
        internal ProcessDataGridEvent.IPlasticContextMenu PlasticMenu { get { return this; } }

        /// <summary>
        /// Variant for the branches list. Branch explorer operations are null, so the branch
        /// explorer submenu is not built and its items stay null. A non-null
        /// showInBranchExplorerMenuOperations adds the show-in-branch-explorer entry, and
        /// branchesViewMenuOperations lets the expand and collapse entries appear when the view is
        /// a tree.
        /// </summary>
        internal static BranchesViewMenu BuildForBranchesView(
            IBranchMenuOperations branchMenuOperations,
            IBranchesViewMenuOperations branchesViewMenuOperations,
            IShowInBranchExplorerMenuOperations showInBranchExplorerMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            bool isTemporaryWorkspace)
        {
            return new BranchesViewMenu(
                branchMenuOperations,
                branchesViewMenuOperations,
                null,
                showInBranchExplorerMenuOperations,
                externalToolsMenuOperations,
                isTemporaryWorkspace);
        }

        /// <summary>
        /// Variant for the branch explorer itself. There are no branches-view or show-in-explorer
        /// operations, so the expand and collapse entries stay hidden and no show-in-explorer entry
        /// is built, but the branch explorer submenu with its filter and relayout items is added.
        /// </summary>
        internal static BranchesViewMenu BuildForBranchExplorer(
            IBranchMenuOperations branchMenuOperations,
            IBranchExplorerBranchMenuOperations branchExplorerBranchMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            bool isTemporaryWorkspace)
        {
            return new BranchesViewMenu(
                branchMenuOperations,
                null,
                branchExplorerBranchMenuOperations,
                null,
                externalToolsMenuOperations,
                isTemporaryWorkspace);
        }

        /// <summary>
        /// Each SetClickEvent made through this object in the build methods has a matching
        /// UnsetClickEvent with the same item and handler in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        BranchesViewMenu(
            IBranchMenuOperations branchMenuOperations,
            IBranchesViewMenuOperations branchesViewMenuOperations,
            IBranchExplorerBranchMenuOperations branchExplorerViewMenuOperations,
            IShowInBranchExplorerMenuOperations showInBranchExplorerMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            bool isTemporaryWorkspace)
        {
            // The operation fields must be assigned before BuildComponents runs, because the build
            // steps test them for null to decide which entries to create.
            mBranchMenuOperations = branchMenuOperations;
            mBranchesViewMenuOperations = branchesViewMenuOperations;
            mBranchExplorerViewMenuOperations = branchExplorerViewMenuOperations;
            mShowInBranchExplorerMenuOperations = showInBranchExplorerMenuOperations;
            // Created here, ahead of BuildComponents, because BuildComponents adds this menu's
            // separator and submenu item to the main list.
            mExternalToolsMenu = new ExternalToolsMenu(
                GlobalConfig.Instance, externalToolsMenuOperations);
            mIsTemporaryWorkspace = isTemporaryWorkspace;

            BuildComponents();
        }

        /// <summary>
        /// Refreshes enabled states first, so the menu reflects the selection at the moment of the
        /// click. It then anchors the menu with a 1x1 placement rectangle at the given position and
        /// opens it on control.
        /// </summary>
        void ProcessDataGridEvent.IPlasticContextMenu.Popup(Control control, Avalonia.Point position)
        {
            UpdateMenuItems();
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false without touching the menu when no item's gesture matches the key, which
        /// leaves the key to the caller. Otherwise it refreshes item states, dispatches the
        /// shortcut through the menu and reports the key as handled.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Refreshing before dispatch means the shortcut sees enabled states computed for the
            // current selection, not the ones left from the last time the menu opened.
            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Disposes the external tools menu, then detaches each click handler using the same item
        /// and handler pairs that the build methods registered.
        /// </summary>
        internal void Dispose()
        {
            mExternalToolsMenu.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mCreateBranchMenuItem, CreateBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSwitchToBranchMenuItem, SwitchToBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMergeBranchMenuItem, MergeBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMergeToBranchMenuItem, MergeToBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCherrypickBranchMenuItem, CherrypickBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffBranchMenuItem, DiffBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffWithAnotherBranchMenuItem, DiffWithAnotherBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mViewChangesetsMenuItem, ViewChangesets_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPullBranchMenuItem, PullBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPullRemoteBranchMenuItem, PullRemoteBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPushBranchMenuItem, PushBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSyncWithGitMenuItem, SyncWithGit_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRenameBranchMenuItem, RenameBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mHideUnhideBranchMenuItem, HideUnhideBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteBranchMenuItem, DeleteBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateCodeReviewMenuItem, CreateCodeReview_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateMergeRequestMenuItem, CreateMergeRequest_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mShowInBranchExplorerMenuItem, ShowInBranchExplorer_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mGoToBranchBaseMenuItem, GoToBranchBase_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mFilterSelectedBranchesMenuItem, FilterSelectedBranches_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mFilterSelectedAndRelatedBranchesMenuItem, FilterSelectedAndRelatedBranches_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mFilterSelectedBranchesPendingMergesMenuItem, FilterSelectedBranchesPendingMerges_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMoveBranchUpMenuItem, MoveBranchUp_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMoveBranchDownMenuItem, MoveBranchDown_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMoveBranchTopMenuItem, MoveBranchTop_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMoveBranchBottomMenuItem, MoveBranchBottom_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mClearBranchRelayoutMenuItem, ClearBranchRelayout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mResetRelayoutDataMenuItem, ResetRelayoutData_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPermissionsMenuItem, Permissions_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateTopLevelBranchMenuItem, CreateTopLevelBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mExpandAllMenuItem, ExpandAll_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCollapseAllMenuItem, CollapseAll_Click);
        }

        /// <summary>
        /// Computes a flags value of allowed operations from the selection count, the
        /// temporary-workspace flag, whether a single selected branch is top level, and the hidden
        /// state of the selection. It then maps each flag onto one item's IsEnabled. Push, pull,
        /// pull remote and sync are not set one by one; they sit in the replication submenu, whose
        /// parent follows the Replication flag.
        /// </summary>
        void UpdateMenuItems()
        {
            int selectedBranchesCount = mBranchMenuOperations.GetSelectedBranchesCount();
            BranchSelectionHiddenState branchSelectionHiddenState =
                mBranchMenuOperations.GetSelectedBranchesHiddenState();

            // The top-level argument is true only when exactly one branch is selected and that
            // branch is top level; see IsSelectedBranchTopLevel.
            BranchMenuOperations availableOperations = BranchMenuUpdater.GetAvailableMenuOperations(
                selectedBranchesCount, false, mIsTemporaryWorkspace,
                IsSelectedBranchTopLevel(mBranchMenuOperations, selectedBranchesCount),
                branchSelectionHiddenState);

            mCreateBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.Create);
            mCreateTopLevelBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.CreateTopLevel);
            mSwitchToBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.Switch);
            mMergeBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.Merge);
            // This item exists only when server-side merge was enabled in the client configuration
            // at construction time.
            if (mMergeToBranchMenuItem != null)
            {
                mMergeToBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.MergeTo);
            }
            mAdvancedMergeMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.AdvancedMerge);
            // Cherrypick has no flag of its own and is enabled together with the advanced merge
            // submenu that contains it.
            mCherrypickBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.AdvancedMerge);
            mDiffBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.Diff);
            mDiffWithAnotherBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.DiffWithAnotherBranch);
            mViewChangesetsMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.GetChangesets);
            mRenameBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.Rename);
            mHideUnhideBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.HideUnhideBranch);
            // The label follows the selection. Only when the state is AllHidden does it read as
            // unhide; any other state, such as a mix of hidden and visible branches, reads as
            // hide.
            mHideUnhideBranchMenuItem.Header = branchSelectionHiddenState == BranchSelectionHiddenState.AllHidden ?
                PlasticLocalization.GetString(PlasticLocalization.Name.UnhideBranch) :
                PlasticLocalization.GetString(PlasticLocalization.Name.HideBranch);
            mDeleteBranchMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.DeleteBranch);
            mReplicationSubMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.Replication);
            mCreateCodeReviewMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.FeedbackCodeReview);
            mCreateMergeRequestMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.CreateMergeRequest);
            mPermissionsMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.ViewPermissions);

            // The external tools submenu refreshes its own items.
            mExternalToolsMenu.UpdateMenuItems();

            // This item is null in the branch explorer variant, where no show-in-explorer
            // operations are given.
            if (mShowInBranchExplorerMenuItem != null)
            {
                mShowInBranchExplorerMenuItem.IsEnabled = mShowInBranchExplorerMenuOperations.CanShowInBranchExplorer();
            }

            // The separator and both items are shown or hidden together, so no lone separator is
            // left as the last entry of the menu when the view is not a tree.
            bool branchesViewDisplayedAsTree = IsBranchesViewDisplayedAsTree();
            mExpandCollapseAllSeparator.IsVisible = branchesViewDisplayedAsTree;
            mExpandAllMenuItem.IsVisible = branchesViewDisplayedAsTree;
            mCollapseAllMenuItem.IsVisible = branchesViewDisplayedAsTree;

            // These items are built only in the branch explorer variant; in the branches view
            // variant they are null, so they are skipped here.
            if (IsBranchExplorerBranchMenu())
            {
                // All three filter entries share the single FilterBranch flag.
                bool hasFilterOperation = availableOperations.HasFlag(BranchMenuOperations.FilterBranch);

                mGoToBranchBaseMenuItem.IsEnabled = availableOperations.HasFlag(BranchMenuOperations.GoToBranchBase);
                mFilterSelectedBranchesMenuItem.IsEnabled = hasFilterOperation;
                mFilterSelectedAndRelatedBranchesMenuItem.IsEnabled = hasFilterOperation;
                mFilterSelectedBranchesPendingMergesMenuItem.IsEnabled = hasFilterOperation;
            }
        }

        /// <summary>
        /// The branch explorer variant is identified solely by having non-null branch explorer
        /// operations.
        /// </summary>
        bool IsBranchExplorerBranchMenu()
        {
            return mBranchExplorerViewMenuOperations != null;
        }

        /// <summary>
        /// Returns false in the branch explorer variant, where no branches-view operations exist,
        /// so expand and collapse stay hidden there.
        /// </summary>
        bool IsBranchesViewDisplayedAsTree()
        {
            return mBranchesViewMenuOperations != null &&
                mBranchesViewMenuOperations.IsDisplayedAsTree();
        }

        /// <summary>
        /// Each handler below only forwards to a single call on one of the operation interfaces;
        /// the menu itself keeps no branch data.
        /// </summary>
        void CreateBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.CreateBranch();
        }

        void CreateTopLevelBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.CreateTopLevelBranch();
        }

        void SwitchToBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.SwitchToBranch();
        }

        void MergeBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.MergeBranch();
        }

        void MergeToBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.MergeToBranch();
        }

        void CherrypickBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.CherrypickBranch();
        }

        void DiffBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.DiffBranch();
        }

        void DiffWithAnotherBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.DiffWithAnotherBranch();
        }

        void ViewChangesets_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.ViewChangesets();
        }

        void PushBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.PushBranch();
        }

        void PullBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.PullBranch();
        }

        void PullRemoteBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.PullRemoteBranch();
        }

        void SyncWithGit_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.SyncWithGit();
        }

        void RenameBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.RenameBranch();
        }

        void HideUnhideBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.HideUnhideBranch();
        }

        void DeleteBranch_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.DeleteBranch();
        }

        void CreateCodeReview_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.CreateCodeReview();
        }

        void CreateMergeRequest_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.CreateMergeRequest();
        }

        /// <summary>
        /// Reachable only when the show-in-explorer item was built, which happens only when its
        /// operations are non-null.
        /// </summary>
        void ShowInBranchExplorer_Click(object sender, EventArgs e)
        {
            mShowInBranchExplorerMenuOperations.ShowInBranchExplorer();
        }

        void Permissions_Click(object sender, EventArgs e)
        {
            mBranchMenuOperations.ViewPermissions();
        }

        /// <summary>
        /// Expand and collapse take routed event args. Their items are visible only while the
        /// branches view reports a tree layout.
        /// </summary>
        void ExpandAll_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mBranchesViewMenuOperations.ExpandAll();
        }

        void CollapseAll_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mBranchesViewMenuOperations.CollapseAll();
        }

        /// <summary>
        /// The branch explorer handlers below use operations that are non-null only in the branch
        /// explorer variant, which is also the only variant that builds their items.
        /// </summary>
        void GoToBranchBase_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.NavigateToBase();
        }

        void FilterSelectedBranches_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.FilterSelectedBranches();
        }

        void FilterSelectedAndRelatedBranches_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.FilterSelectedAndRelatedBranches();
        }

        void FilterSelectedBranchesPendingMerges_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.FilterSelectedBranchesPendingMerges();
        }

        void MoveBranchUp_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.MoveBranchUp();
        }

        void MoveBranchDown_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.MoveBranchDown();
        }

        void MoveBranchTop_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.MoveBranchTop();
        }

        void MoveBranchBottom_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.MoveBranchBottom();
        }

        void ClearBranchRelayout_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.ClearBranchRelayout();
        }

        void ResetRelayoutData_Click(object sender, EventArgs args)
        {
            mBranchExplorerViewMenuOperations.ResetRelayoutData();
        }

        /// <summary>
        /// Any count other than one returns false without fetching a branch, including zero or
        /// several selected branches. For example, a count of 3 returns false at once, so
        /// GetSelectedBranch is called only for a single selection.
        /// </summary>
        static bool IsSelectedBranchTopLevel(
            IBranchMenuOperations branchMenuOperations,
            int selectedBranchesCount)
        {
            if (selectedBranchesCount != 1)
                return false;

            return BranchOperations.IsTopLevelBranch(branchMenuOperations.GetSelectedBranch());
        }

        /// <summary>
        /// Creates the always-present items first, then adds items in display order with separators
        /// between groups. Optional items depend on configuration read once here, so later
        /// configuration changes do not alter a menu that already exists.
        /// </summary>
        void BuildComponents()
        {
            mCreateBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.NewBranch));
            mEventExceptionsCatcher.SetClickEvent(mCreateBranchMenuItem, CreateBranch_Click);
            mCreateBranchMenuItem.InputGesture = GetPlasticShortcut.ForNew();

            mSwitchToBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.SwitchToBranchMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mSwitchToBranchMenuItem, SwitchToBranch_Click);
            mSwitchToBranchMenuItem.InputGesture = GetPlasticShortcut.ForSwitch();

            mMergeBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.MergeBranchMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mMergeBranchMenuItem, MergeBranch_Click);
            mMergeBranchMenuItem.InputGesture = GetPlasticShortcut.ForMerge();

            mDiffBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.DiffAgainstCurrentWorkspace));
            mEventExceptionsCatcher.SetClickEvent(mDiffBranchMenuItem, DiffBranch_Click);
            mDiffBranchMenuItem.InputGesture = GetPlasticShortcut.ForDiff();

            mDiffWithAnotherBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.DiffWithAnotherBranch));
            mEventExceptionsCatcher.SetClickEvent(mDiffWithAnotherBranchMenuItem, DiffWithAnotherBranch_Click);

            mViewChangesetsMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.ViewChangesets));
            mEventExceptionsCatcher.SetClickEvent(mViewChangesetsMenuItem, ViewChangesets_Click);

            mRenameBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.RenameBranch));
            mEventExceptionsCatcher.SetClickEvent(mRenameBranchMenuItem, RenameBranch_Click);
            mRenameBranchMenuItem.InputGesture = GetPlasticShortcut.ForRename();

            mHideUnhideBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.HideBranch));
            mEventExceptionsCatcher.SetClickEvent(mHideUnhideBranchMenuItem, HideUnhideBranch_Click);
            mHideUnhideBranchMenuItem.InputGesture = GetPlasticShortcut.ForHideUnhide();

            mDeleteBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.DeleteBranch));
            mEventExceptionsCatcher.SetClickEvent(mDeleteBranchMenuItem, DeleteBranch_Click);
            mDeleteBranchMenuItem.InputGesture = GetPlasticShortcut.ForDelete();

            mCreateCodeReviewMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.FeedbackCodeReviewMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mCreateCodeReviewMenuItem, CreateCodeReview_Click);

            mCreateMergeRequestMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.CreateMergeRequestMenu));
            mEventExceptionsCatcher.SetClickEvent(mCreateMergeRequestMenuItem, CreateMergeRequest_Click);

            mCreateTopLevelBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.NewTopLevelBranch));
            mEventExceptionsCatcher.SetClickEvent(mCreateTopLevelBranchMenuItem, CreateTopLevelBranch_Click);

            mPermissionsMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.ViewPermissionsMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mPermissionsMenuItem, Permissions_Click);
            mPermissionsMenuItem.InputGesture = GetPlasticShortcut.ForPermissions();

            mExpandCollapseAllSeparator = new Separator();

            mExpandAllMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.RevisionExpandAll));
            mEventExceptionsCatcher.SetClickEvent(mExpandAllMenuItem, ExpandAll_Click);
            mExpandAllMenuItem.InputGesture = GetPlasticShortcut.ForExpandAll();

            mCollapseAllMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.RevisionCollapseAll));
            mEventExceptionsCatcher.SetClickEvent(mCollapseAllMenuItem, CollapseAll_Click);
            mCollapseAllMenuItem.InputGesture = GetPlasticShortcut.ForCollapseAll();

            // The order of this list is the order in which the entries appear in the menu.
            var items = new List<Control>();

            items.Add(mCreateBranchMenuItem);
            items.Add(mSwitchToBranchMenuItem);
            items.Add(new Separator());

            items.Add(mMergeBranchMenuItem);

            // The server-side merge setting decides whether the merge-to item is created at all;
            // when the setting is off, mMergeToBranchMenuItem stays null.
            if (ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled())
            {
                mMergeToBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.MergeToBranchMenuItem));
                mEventExceptionsCatcher.SetClickEvent(mMergeToBranchMenuItem, MergeToBranch_Click);
                items.Add(mMergeToBranchMenuItem);
            }

            items.Add(BuildAdvancedMergeSubMenuItem());

            items.Add(new Separator());

            items.Add(mDiffBranchMenuItem);
            items.Add(mDiffWithAnotherBranchMenuItem);
            items.Add(mViewChangesetsMenuItem);

            items.Add(new Separator());

            items.Add(BuildReplicationSubMenuItem());

            items.Add(new Separator());

            items.Add(mRenameBranchMenuItem);
            items.Add(mHideUnhideBranchMenuItem);
            items.Add(mDeleteBranchMenuItem);

            items.Add(new Separator());

            // The merge request item is always created and is enabled by its flag, but it is
            // placed in the menu only when merge requests are enabled in the GUI configuration.
            if (PlasticGuiConfig.Get().Configuration.MergeRequestEnabled)
                items.Add(mCreateMergeRequestMenuItem);

            items.Add(mCreateCodeReviewMenuItem);

            // The branch explorer submenu, with its own leading separator, is added only in the
            // branch explorer variant.
            if (IsBranchExplorerBranchMenu())
            {
                items.Add(new Separator());
                items.Add(BuildBranchExplorerSubMenuItem());
            }

            // The item is built and wired only when its operations exist; otherwise the field
            // stays null.
            if (mShowInBranchExplorerMenuOperations != null)
            {
                mShowInBranchExplorerMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.ShowInBranchExplorer));
                mEventExceptionsCatcher.SetClickEvent(mShowInBranchExplorerMenuItem, ShowInBranchExplorer_Click);

                items.Add(new Separator());
                items.Add(mShowInBranchExplorerMenuItem);
            }

            items.Add(new Separator());

            items.Add(mCreateTopLevelBranchMenuItem);

            items.Add(new Separator());

            items.Add(mPermissionsMenuItem);

            // The external tools menu supplies its own separator and its own submenu item.
            items.Add(mExternalToolsMenu.GetSeparator());
            items.Add(mExternalToolsMenu.GetExternalToolsSubmenuItem());

            // Kept as the last group, so hiding the separator and both items leaves no empty
            // section at the end.
            items.Add(mExpandCollapseAllSeparator);
            items.Add(mExpandAllMenuItem);
            items.Add(mCollapseAllMenuItem);

            mMenu = MenuBuilder.BuildMenu(items);
        }

        /// <summary>
        /// Builds the cherrypick entry and wraps it in the advanced merge submenu. Both are stored
        /// in fields because UpdateMenuItems toggles them.
        /// </summary>
        MenuItem BuildAdvancedMergeSubMenuItem()
        {
            mCherrypickBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.CherrypickBranchMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mCherrypickBranchMenuItem, CherrypickBranch_Click);

            mAdvancedMergeMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedMergeMenuItem));
            mAdvancedMergeMenuItem.ItemsSource = new List<MenuItem>()
            {
                mCherrypickBranchMenuItem,
            };

            return mAdvancedMergeMenuItem;
        }

        /// <summary>
        /// Groups push, pull and pull remote, then a separator and the Git sync entry.
        /// UpdateMenuItems enables or disables only the parent item, which gates all four children
        /// together.
        /// </summary>
        MenuItem BuildReplicationSubMenuItem()
        {
            mPushBranchMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PushBranchMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mPushBranchMenuItem, PushBranch_Click);

            mPullBranchMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PullBranchMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mPullBranchMenuItem, PullBranch_Click);

            mPullRemoteBranchMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PullRemoteBranchMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mPullRemoteBranchMenuItem, PullRemoteBranch_Click);

            mSyncWithGitMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.SyncWithGitMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mSyncWithGitMenuItem, SyncWithGit_Click);

            mReplicationSubMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ReplicationMenuItem));
            mReplicationSubMenuItem.ItemsSource = new List<Control>()
            {
                mPushBranchMenuItem,
                mPullBranchMenuItem,
                mPullRemoteBranchMenuItem,
                new Separator(),
                mSyncWithGitMenuItem,
            };

            return mReplicationSubMenuItem;
        }

        /// <summary>
        /// Called only for the branch explorer variant. It puts go-to-base first, then the three
        /// filters, with the relayout submenu last and separators between the groups.
        /// </summary>
        MenuItem BuildBranchExplorerSubMenuItem()
        {
            mGoToBranchBaseMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.GoToBranchBaseMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mGoToBranchBaseMenuItem, GoToBranchBase_Click);

            mFilterSelectedBranchesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.FilterSelectedBranches));
            mEventExceptionsCatcher.SetClickEvent(mFilterSelectedBranchesMenuItem, FilterSelectedBranches_Click);

            mFilterSelectedAndRelatedBranchesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.FilterSelectedAndRelatedBranches));
            mEventExceptionsCatcher.SetClickEvent(mFilterSelectedAndRelatedBranchesMenuItem, FilterSelectedAndRelatedBranches_Click);

            mFilterSelectedBranchesPendingMergesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.FilterSelectedBranchesPendingMerges));
            mEventExceptionsCatcher.SetClickEvent(mFilterSelectedBranchesPendingMergesMenuItem, FilterSelectedBranchesPendingMerges_Click);

            mBranchExplorerSubMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchExplorerMenuItem));
            mBranchExplorerSubMenuItem.ItemsSource = new List<Control>()
            {
                mGoToBranchBaseMenuItem,
                new Separator(),
                mFilterSelectedBranchesMenuItem,
                mFilterSelectedAndRelatedBranchesMenuItem,
                mFilterSelectedBranchesPendingMergesMenuItem,
                new Separator(),
                BuildRelayoutSubMenuItem()
            };

            return mBranchExplorerSubMenuItem;
        }

        /// <summary>
        /// Builds the relayout submenu: four move items that carry input gestures, then the clear
        /// and reset items, each set apart by a separator. UpdateMenuItems does not change the
        /// enabled state of these items.
        /// </summary>
        MenuItem BuildRelayoutSubMenuItem()
        {
            mMoveBranchUpMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchUpMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mMoveBranchUpMenuItem, MoveBranchUp_Click);
            mMoveBranchUpMenuItem.InputGesture = GetPlasticShortcut.ForMoveBranchUp();

            mMoveBranchDownMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchDownMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mMoveBranchDownMenuItem, MoveBranchDown_Click);
            mMoveBranchDownMenuItem.InputGesture = GetPlasticShortcut.ForMoveBranchDown();

            mMoveBranchTopMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchTopMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mMoveBranchTopMenuItem, MoveBranchTop_Click);
            mMoveBranchTopMenuItem.InputGesture = GetPlasticShortcut.ForMoveBranchTop();

            mMoveBranchBottomMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchBottomMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mMoveBranchBottomMenuItem, MoveBranchBottom_Click);
            mMoveBranchBottomMenuItem.InputGesture = GetPlasticShortcut.ForMoveBranchBottom();

            mClearBranchRelayoutMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ClearBranchRelayoutMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mClearBranchRelayoutMenuItem, ClearBranchRelayout_Click);
            mClearBranchRelayoutMenuItem.InputGesture = GetPlasticShortcut.ForClearBranchLayout();

            mResetRelayoutDataMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetRelayoutDataMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mResetRelayoutDataMenuItem, ResetRelayoutData_Click);

            mRelayoutSubMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.RelayoutMenuItem));
            mRelayoutSubMenuItem.ItemsSource = new List<Control>()
            {
                mMoveBranchUpMenuItem,
                mMoveBranchDownMenuItem,
                mMoveBranchTopMenuItem,
                mMoveBranchBottomMenuItem,
                new Separator(),
                mClearBranchRelayoutMenuItem,
                new Separator(),
                mResetRelayoutDataMenuItem
            };

            return mRelayoutSubMenuItem;
        }

        /// <summary>
        /// Assigned in BuildComponents; the item fields below are assigned there or in the submenu
        /// builders.
        /// </summary>
        ContextMenu mMenu;

        MenuItem mCreateBranchMenuItem;
        MenuItem mCreateTopLevelBranchMenuItem;
        MenuItem mSwitchToBranchMenuItem;
        MenuItem mMergeBranchMenuItem;
        /// <summary>
        /// Null when server-side merge is disabled.
        /// </summary>
        MenuItem mMergeToBranchMenuItem;
        MenuItem mAdvancedMergeMenuItem;
        MenuItem mCherrypickBranchMenuItem;
        MenuItem mDiffBranchMenuItem;
        MenuItem mDiffWithAnotherBranchMenuItem;
        MenuItem mViewChangesetsMenuItem;
        MenuItem mReplicationSubMenuItem;
        MenuItem mPushBranchMenuItem;
        MenuItem mPullBranchMenuItem;
        MenuItem mPullRemoteBranchMenuItem;
        MenuItem mSyncWithGitMenuItem;
        MenuItem mRenameBranchMenuItem;
        MenuItem mHideUnhideBranchMenuItem;
        MenuItem mDeleteBranchMenuItem;
        MenuItem mCreateCodeReviewMenuItem;
        MenuItem mCreateMergeRequestMenuItem;

        /// <summary>
        /// Null unless show-in-explorer operations were given.
        /// </summary>
        MenuItem mShowInBranchExplorerMenuItem;

        /// <summary>
        /// This field and the filter and relayout items below are null outside the branch explorer
        /// variant.
        /// </summary>
        MenuItem mBranchExplorerSubMenuItem;
        MenuItem mGoToBranchBaseMenuItem;
        MenuItem mFilterSelectedBranchesMenuItem;
        MenuItem mFilterSelectedAndRelatedBranchesMenuItem;
        MenuItem mFilterSelectedBranchesPendingMergesMenuItem;
        MenuItem mRelayoutSubMenuItem;
        MenuItem mMoveBranchUpMenuItem;
        MenuItem mMoveBranchDownMenuItem;
        MenuItem mMoveBranchTopMenuItem;
        MenuItem mMoveBranchBottomMenuItem;
        MenuItem mClearBranchRelayoutMenuItem;
        MenuItem mResetRelayoutDataMenuItem;
        MenuItem mPermissionsMenuItem;

        /// <summary>
        /// Kept as a field so UpdateMenuItems can toggle its visibility together with the expand
        /// and collapse items.
        /// </summary>
        Separator mExpandCollapseAllSeparator;
        MenuItem mExpandAllMenuItem;
        MenuItem mCollapseAllMenuItem;

        /// <summary>
        /// Which of these is null identifies the variant. mBranchMenuOperations is used without a
        /// null check, so both factories must pass it.
        /// </summary>
        readonly IBranchMenuOperations mBranchMenuOperations;
        readonly IBranchesViewMenuOperations mBranchesViewMenuOperations;
        readonly IBranchExplorerBranchMenuOperations mBranchExplorerViewMenuOperations;
        readonly IShowInBranchExplorerMenuOperations mShowInBranchExplorerMenuOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;
        readonly bool mIsTemporaryWorkspace;
    }
}
