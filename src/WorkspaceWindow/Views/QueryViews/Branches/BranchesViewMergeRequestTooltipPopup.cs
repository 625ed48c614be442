/*
 * Shows a merge request tooltip in a popup below a hovered branch-tree control, opening and
 * closing it after short delays. Controls registered through AttachHover report pointer enter and
 * exit. An enter maps the control to its row's BranchTreeNode, fetches that branch's merge
 * requests from the loader, fills the tooltip and starts the show runner (400). Leaving the target
 * or the tooltip starts the close runner (150). Two flags, pointer-in-target and
 * pointer-in-tooltip, are the shared state the delayed callbacks re-check. This lets the pointer
 * move from a row onto the popup without closing it.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using Codice.Client.Common.Threading;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    internal class BranchesViewMergeRequestTooltipPopup : Popup, IDisposable
    {
        internal BranchesViewMergeRequestTooltipPopup(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            TreeDataGrid tree,
            AsyncMergeRequestLoader mergeRequestLoader,
            MergeRequestWindowLauncher mergeRequestWindowLauncher)
        {
            mTree = tree;
            mMergeRequestLoader = mergeRequestLoader;
            Placement = PlacementMode.BottomEdgeAlignedLeft;

            mMergeRequestTooltip = new MergeRequestTooltip(
                wkInfo, repSpec, mergeRequestWindowLauncher);
            // The tooltip is the popup's content, and its own enter and exit events are hooked
            // below so hovering the popup keeps it alive.
            Child = mMergeRequestTooltip;

            mDelayedShowActionRunner = new DelayedActionRunner(400, DelayedShow);
            mDelayedCloseActionRunner = new DelayedActionRunner(150, DelayedClose);

            mEventExceptionsCatcher.SetPointerEnteredEvent(
                mMergeRequestTooltip, OnTooltipPointerEntered);

            mEventExceptionsCatcher.SetPointerExitedEvent(
                mMergeRequestTooltip, OnTooltipPointerExited);

            mEventExceptionsCatcher.SetClickEvent(
                mMergeRequestTooltip.InfoView.TitleLink, OnMergeRequestTitleLinkClicked);
        }

        /// <summary>
        /// Guarded by the HashSet, so calling this again for the same control does not attach a
        /// second pair of handlers.
        /// </summary>
        internal void AttachHover(Control target)
        {
            if (mAttachedTargets.Contains(target))
                return;

            mAttachedTargets.Add(target);

            mEventExceptionsCatcher.SetPointerEnteredEvent(target, OnTargetPointerEntered);
            mEventExceptionsCatcher.SetPointerExitedEvent(target, OnTargetPointerExited);
        }

        public void Dispose()
        {
            // Both runners are stopped before closing so that neither pending callback acts after
            // the popup has been shut.
            mDelayedShowActionRunner.Stop();
            mDelayedCloseActionRunner.Stop();
            IsOpen = false;

            foreach (Control attachedTarget in mAttachedTargets)
            {
                mEventExceptionsCatcher.UnsetPointerEnteredEvent(attachedTarget, OnTargetPointerEntered);
                mEventExceptionsCatcher.UnsetPointerExitedEvent(attachedTarget, OnTargetPointerExited);
            }

            mAttachedTargets.Clear();

            mEventExceptionsCatcher.UnsetPointerEnteredEvent(mMergeRequestTooltip, OnTooltipPointerEntered);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(mMergeRequestTooltip, OnTooltipPointerExited);

            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeRequestTooltip.InfoView.TitleLink, OnMergeRequestTitleLinkClicked);

            mMergeRequestTooltip.Dispose();
        }

        /// <summary>
        /// Returns without changing any state when there is no row node or the branch has no merge
        /// requests. For example, moving from a row with merge requests to one without lets the
        /// close already started by the exit proceed.
        /// </summary>
        void OnTargetPointerEntered(object sender, PointerEventArgs e)
        {
            Control target = sender as Control;
            if (target == null)
                return;

            BranchTreeNode branch = LookupRowNode(target);
            if (branch == null)
                return;

            List<MergeRequestData> mrs = mMergeRequestLoader.GetMergeRequests(
                branch.BranchInfo.Id);

            if (mrs.Count == 0)
                return;

            // Open over a different row: close now so the show delay reopens it anchored at the
            // new target.
            if (IsOpen && target != mCurrentTarget)
                IsOpen = false;

            mCurrentTarget = target;
            PlacementTarget = target;
            mMergeRequestTooltip.SetInfo(mrs);

            mIsPointerInTarget = true;

            // Cancels a close started by leaving the previous target, which would otherwise hide
            // the popup that is about to show.
            mDelayedCloseActionRunner.Stop();
            mDelayedShowActionRunner.Run();
        }

        void OnTargetPointerExited(object sender, PointerEventArgs e)
        {
            mIsPointerInTarget = false;

            mDelayedShowActionRunner.Stop();
            mDelayedCloseActionRunner.Run();
        }

        /// <summary>
        /// Moving onto the popup within the close delay cancels the pending close.
        /// </summary>
        void OnTooltipPointerEntered(object sender, PointerEventArgs e)
        {
            mIsPointerInTooltip = true;
            mDelayedCloseActionRunner.Stop();
        }

        void OnTooltipPointerExited(object sender, PointerEventArgs e)
        {
            mIsPointerInTooltip = false;
            mDelayedCloseActionRunner.Run();
        }

        /// <summary>
        /// Clearing both flags and stopping both runners makes the click close the popup at once,
        /// with no delayed callback reopening it.
        /// </summary>
        void OnMergeRequestTitleLinkClicked(object sender, RoutedEventArgs e)
        {
            mIsPointerInTarget = false;
            mIsPointerInTooltip = false;

            mDelayedShowActionRunner.Stop();
            mDelayedCloseActionRunner.Stop();
            IsOpen = false;
        }

        void DelayedShow()
        {
            // The pointer may have left during the delay; being over either the target or the
            // tooltip is enough to show.
            if (!mIsPointerInTarget && !mIsPointerInTooltip)
                return;

            IsOpen = true;
        }

        void DelayedClose()
        {
            // Closes only when the pointer is over neither the target nor the tooltip.
            if (mIsPointerInTarget || mIsPointerInTooltip)
                return;

            IsOpen = false;
        }

        /// <summary>
        /// Walks up the visual parents to the nearest TreeDataGridRow and uses its RowIndex to
        /// index mTree.Rows. Returns null if no such row is found, the rows are missing, the index
        /// is out of range, or the row's model is not a BranchTreeNode.
        /// </summary>
        BranchTreeNode LookupRowNode(Control control)
        {
            Visual current = control;

            while (current != null)
            {
                if (current is TreeDataGridRow hoveredRow)
                {
                    IRows treeRows = mTree.Rows;
                    if (treeRows == null)
                        return null;

                    int rowIndex = hoveredRow.RowIndex;
                    if (rowIndex < 0 || rowIndex >= treeRows.Count)
                        return null;

                    IRow<IPlasticTreeNode> node = treeRows[rowIndex] as IRow<IPlasticTreeNode>;
                    if (node == null)
                        return null;

                    return node.Model as BranchTreeNode;
                }

                current = current.GetVisualParent();
            }

            return null;
        }

        /// <summary>
        /// The target whose merge requests were last loaded; a new enter is compared against it to
        /// decide whether to close first.
        /// </summary>
        Control mCurrentTarget;
        bool mIsPointerInTarget;
        bool mIsPointerInTooltip;

        readonly TreeDataGrid mTree;
        readonly AsyncMergeRequestLoader mMergeRequestLoader;
        readonly MergeRequestTooltip mMergeRequestTooltip;
        readonly DelayedActionRunner mDelayedShowActionRunner;
        readonly DelayedActionRunner mDelayedCloseActionRunner;
        readonly HashSet<Control> mAttachedTargets = new HashSet<Control>();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
