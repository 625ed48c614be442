/*
 * Shows a hover tooltip for a branch shape in the branch explorer, holding either the branch's
 * linked issue-tracker task or its merge requests. Pointer events on the shape and on the tooltip
 * body set flags, and four delayed runners act on those flags when they fire: one computes
 * content, one opens, one closes, and one switches from merge request content back to task
 * content. Content is kept in two slots, linked task and merge request, and UpdateVisibleContent
 * picks which of them goes into the single ContentControl. The task lookup runs through a thread
 * waiter and reports back in its completion delegate, while merge requests are read from the
 * loader directly. Dispose stops the runners and unhooks every handler.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.MergeRequest;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.EventTracking;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.Config;
using Codice.Client.IssueTracker;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups
{
    internal class BranchShapeTooltipPopup : Popup
    {
        internal ContentControl Content { get { return mContent; } }

        internal LinkedTaskTooltip LinkedTaskTooltip { get { return mLinkedTaskTooltip; } }
        internal MergeRequestTooltip MergeRequestTooltip { get { return mMergeRequestTooltip; } }

        /// <summary>
        /// BuildComponents must run before ShowLoadingTooltip, because the latter puts
        /// mLoadingTooltip into mContent and both are created there. Calculation (200) is scheduled
        /// sooner than opening (400), so content is usually being computed before the open check.
        /// The short close and revert delays let the pointer move from the shape to the tooltip
        /// without losing it.
        /// </summary>
        internal BranchShapeTooltipPopup(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BrExShape shape,
            AsyncMergeRequestLoader mergeRequestLoader,
            MergeRequestWindowLauncher mergeRequestWindowLauncher)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mShape = shape;
            mMergeRequestLoader = mergeRequestLoader;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;

            BuildComponents();
            ShowLoadingTooltip();

            mDelayedCalculateTooltipActionRunner = new DelayedActionRunner(
                200, DelayedCalculateTooltip);
            mDelayedShowTooltipActionRunner = new DelayedActionRunner(
                400, DelayedOpenTooltip);
            mDelayedCloseTooltipActionRunner = new DelayedActionRunner(
                150, DelayedCloseTooltip);
            mDelayedRevertToLinkedTaskContentActionRunner = new DelayedActionRunner(
                150, DelayedRevertToLinkedTaskContent);
        }

        /// <summary>
        /// Called from outside when the pointer crosses the merge request icon, and repeated calls
        /// with the same value are ignored. Entering switches to merge request content at once and
        /// cancels any pending revert. Leaving only schedules the revert, so the pointer can move
        /// into the tooltip, whose enter handler then cancels it.
        /// </summary>
        internal void SetPointerOverMergeRequestIcon(bool isOverIcon)
        {
            if (mIsPointerOverMergeRequestIcon == isOverIcon)
                return;

            mIsPointerOverMergeRequestIcon = isOverIcon;

            if (isOverIcon)
            {
                mDelayedRevertToLinkedTaskContentActionRunner.Stop();
                mIsShowingMergeRequestContent = true;
                UpdateVisibleContent();
                return;
            }

            mDelayedRevertToLinkedTaskContentActionRunner.Run();
        }

        /// <summary>
        /// Closes the popup and stops every runner so no delayed callback acts on it afterwards,
        /// then unhooks each handler hooked in BuildComponents and BuildMergeRequestTooltip. The
        /// title link handler exists only if the merge request tooltip was built, hence the null
        /// check.
        /// </summary>
        internal void Dispose()
        {
            IsOpen = false;

            mDelayedCalculateTooltipActionRunner.Stop();
            mDelayedShowTooltipActionRunner.Stop();
            mDelayedCloseTooltipActionRunner.Stop();
            mDelayedRevertToLinkedTaskContentActionRunner.Stop();

            mEventExceptionsCatcher.UnsetPointerPressedEvent(
                mShape, OnShapePointerPressed);
            mEventExceptionsCatcher.UnsetPointerEnteredEvent(
                mShape, OnShapePointerEntered);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(
                mShape, OnShapePointerExited);

            mEventExceptionsCatcher.UnsetPointerEnteredEvent(
                mContent, OnTooltipPointerEntered);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(
                mContent, OnTooltipPointerExited);

            if (mMergeRequestTooltip != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mMergeRequestTooltip.InfoView.TitleLink,
                    OnMergeRequestTitleLinkClicked);

            mLinkedTaskTooltip?.Dispose();
            mMergeRequestTooltip?.Dispose();
        }

        /// <summary>
        /// Runs the calculation at once, without the 200 delay.
        /// </summary>
        internal void RaiseCalculateTooltipForTesting()
        {
            DelayedCalculateTooltip();
        }

        /// <summary>
        /// A press hides the tooltip and cancels pending calculation and opening. Clearing
        /// mIsPointerInShape keeps UpdateVisibleContent and DelayedOpenTooltip from reopening it
        /// until the pointer enters again.
        /// </summary>
        void OnShapePointerPressed(object sender, PointerEventArgs e)
        {
            mIsPointerInShape = false;

            mDelayedCalculateTooltipActionRunner.Stop();
            mDelayedShowTooltipActionRunner.Stop();
            IsOpen = false;
        }

        /// <summary>
        /// Each entry schedules both calculation and opening, so content is refreshed on every
        /// hover.
        /// </summary>
        void OnShapePointerEntered(object sender, PointerEventArgs e)
        {
            mIsPointerInShape = true;

            mDelayedCalculateTooltipActionRunner.Run();
            mDelayedShowTooltipActionRunner.Run();
        }

        /// <summary>
        /// Closing is deferred so DelayedCloseTooltip can see whether the pointer reached the
        /// tooltip in the meantime.
        /// </summary>
        void OnShapePointerExited(object sender, PointerEventArgs e)
        {
            mIsPointerInShape = false;
            mDelayedCloseTooltipActionRunner.Run();
        }

        /// <summary>
        /// While the pointer is on the tooltip, merge request content stays even though the pointer
        /// has left the icon.
        /// </summary>
        void OnTooltipPointerEntered(object sender, PointerEventArgs e)
        {
            mIsPointerInTooltip = true;

            if (mIsShowingMergeRequestContent)
                mDelayedRevertToLinkedTaskContentActionRunner.Stop();
        }

        /// <summary>
        /// Schedules a close and, if merge requests are shown, a revert. Both re-check the flags
        /// when they fire, so re-entering the shape or the tooltip first keeps the current content.
        /// </summary>
        void OnTooltipPointerExited(object sender, PointerEventArgs e)
        {
            mIsPointerInTooltip = false;

            mDelayedCloseTooltipActionRunner.Run();

            if (mIsShowingMergeRequestContent)
                mDelayedRevertToLinkedTaskContentActionRunner.Run();
        }

        void DelayedOpenTooltip()
        {
            // Re-checked when the timer fires because the pointer may have left during the 400 ms
            // delay; with nothing to show it stays closed.
            if ((!mIsPointerInShape && !mIsPointerInTooltip) || mContent.Content == null)
                return;

            IsOpen = true;
        }

        void DelayedCloseTooltip()
        {
            // The pointer came back to the shape or the tooltip within the delay.
            if (mIsPointerInShape || mIsPointerInTooltip)
                return;

            IsOpen = false;
        }

        /// <summary>
        /// Skipped while a task lookup is still running, so hovers in quick succession never start
        /// a second lookup. SetLoading resets the loading control, which may still show the error
        /// of a failed earlier lookup. The merge request part runs only when the configuration
        /// enables it.
        /// </summary>
        void DelayedCalculateTooltip()
        {
            if (mIsFillingTooltip)
                return;

            mLoadingTooltip.SetLoading();

            CalculateLinkedTaskTooltip();

            if (PlasticGuiConfig.Get().Configuration.MergeRequestEnabled)
                CalculateMergeRequestTooltip();
        }

        /// <summary>
        /// Without an active issue tracker the task slot is emptied. The tooltip control is built
        /// here on first need if construction did not build it, as when the tracker was found but
        /// was not active then.
        /// </summary>
        void CalculateLinkedTaskTooltip()
        {
            if (!ShouldShowLinkedTask(mIssueTracker))
            {
                ClearLinkedTaskContent();
                return;
            }

            if (mLinkedTaskTooltip == null)
                BuildLinkedTaskTooltip();

            FillLinkedTaskTooltip();
        }

        /// <summary>
        /// With no loader the merge request slot is emptied; otherwise the control is built on
        /// first need and filled.
        /// </summary>
        void CalculateMergeRequestTooltip()
        {
            if (!ShouldShowMergeRequest(mMergeRequestLoader))
            {
                ClearMergeRequestContent();
                return;
            }


            if (mMergeRequestTooltip == null)
                BuildMergeRequestTooltip();

            FillMergeRequestTooltip();
        }

        /// <summary>
        /// mIsFillingTooltip is set before starting so DelayedCalculateTooltip skips overlapping
        /// calls, and the completion delegate clears it before anything else, error included. The
        /// first delegate looks up the task by branch caption and, when the selected shape's source
        /// repository is known, the branch info and owner. The locals carry these results to the
        /// completion delegate.
        /// </summary>
        void FillLinkedTaskTooltip()
        {
            mIsFillingTooltip = true;

            PlasticTask task = null;

            BranchInfo branchInfo = null;
            string owner = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(/*threadOperationDelegate*/ delegate
            {
                task = mIssueTracker.Extension.GetTaskForBranch(mShape.BranchDraw.Caption);

                VirtualShape virtualShape = mShape.GetVirtualShapeForSelection();

                RepositorySpec repSpec = ((BrExObject)virtualShape.DrawInfo.Tag)
                    ?.SourceRepInfo?.GetRepSpec();

                // With no repository spec the task is still shown, but branch info and owner stay
                // null.
                if (repSpec == null)
                    return;

                RepObjectInfo repObjectInfo = BranchExplorerObjectResolver
                    .GetRepObjectInfo(repSpec, virtualShape.DrawInfo);

                branchInfo = (BranchInfo)repObjectInfo;
                owner = RepObjectPropertiesView.GetOwner(repSpec.Server, repObjectInfo);
            },
            /*afterOperationDelegate*/ delegate
            {
                mIsFillingTooltip = false;

                // A failed lookup puts the loading control, switched to its error state, into the
                // task slot.
                if (waiter.Exception != null)
                {
                    ExceptionsHandler.LogException("FillLinkedTaskTooltip", waiter.Exception);
                    mLoadingTooltip.SetError();
                    ShowLoadingTooltip();
                    return;
                }

                // No task is linked to this branch, so the task slot is emptied; this closes the
                // popup unless merge request content is showing.
                if (task == null)
                {
                    ClearLinkedTaskContent();
                    return;
                }

                ShowLinkedTaskTooltip(task, branchInfo, owner);
            });
        }

        void FillMergeRequestTooltip()
        {
            // Read synchronously from the loader by branch id; an empty list empties the slot.
            List<MergeRequestData> mergeRequests = mMergeRequestLoader.GetMergeRequests(mShape.BranchDraw.Id);

            if (mergeRequests.Count == 0)
            {
                ClearMergeRequestContent();
                return;
            }

            ShowMergeRequestTooltip(mergeRequests);
        }

        void ShowLinkedTaskTooltip(
            PlasticTask task,
            BranchInfo branchInfo,
            string owner)
        {
            mLinkedTaskTooltip.SetInfo(task, branchInfo, owner, mIssueTracker.Extension);
            mLinkedTaskContent = mLinkedTaskTooltip;
            UpdateVisibleContent();
        }

        void ShowMergeRequestTooltip(List<MergeRequestData> mergeRequests)
        {
            mMergeRequestTooltip.SetInfo(mergeRequests);
            // Only fills the slot; it becomes visible while mIsShowingMergeRequestContent is set
            // by the icon hover.
            mMergeRequestContent = mMergeRequestTooltip;
            UpdateVisibleContent();
        }

        void ShowLoadingTooltip()
        {
            // The loading control sits in the task slot, so a later task result or error replaces
            // it.
            mLinkedTaskContent = mLoadingTooltip;
            UpdateVisibleContent();
        }

        void ClearLinkedTaskContent()
        {
            mLinkedTaskContent = null;
            UpdateVisibleContent();
        }

        void ClearMergeRequestContent()
        {
            mMergeRequestContent = null;
            UpdateVisibleContent();
        }

        void UpdateVisibleContent()
        {
            // Merge request content wins only while requested and present; otherwise linked task
            // content shows, which may be null: then the popup closes, and content coming while the
            // pointer is on the shape opens it.
            if (mIsShowingMergeRequestContent && mMergeRequestContent != null)
                mContent.Content = mMergeRequestContent;
            else
                mContent.Content = mLinkedTaskContent;

            if (mContent.Content == null)
                IsOpen = false;
            else if (mIsPointerInShape && !IsOpen)
                mDelayedShowTooltipActionRunner.Run();
        }

        void DelayedRevertToLinkedTaskContent()
        {
            // Fires after the pointer leaves the icon or the tooltip, and does nothing if the
            // pointer is back on either.
            if (mIsPointerOverMergeRequestIcon || mIsPointerInTooltip)
                return;

            mIsShowingMergeRequestContent = false;
            UpdateVisibleContent();
        }

        /// <summary>
        /// Only branch and branch caption shapes that have a branch drawing get a task tooltip. The
        /// issue tracker is resolved for the branch's own source repository, taken from the
        /// drawing's tag rather than mRepSpec. mIssueTracker is kept even when inactive so
        /// CalculateLinkedTaskTooltip can check it again.
        /// </summary>
        void BuildLinkedTaskTooltip()
        {
            if (mShape.BranchDraw == null)
                return;

            if (!(mShape is BranchShape) &&
                !(mShape is BranchCaptionShape))
                return;

            mIssueTracker = PlasticGui.Plastic.API.GetIssueTracker(
                GlobalConfig.Instance,
                ((BrExObject)mShape.BranchDraw.Tag)
                    .SourceRepInfo.GetRepSpec());

            if (!ShouldShowLinkedTask(mIssueTracker))
                return;

            mLinkedTaskTooltip = new LinkedTaskTooltip();
        }

        /// <summary>
        /// Same shape checks as for the task tooltip. The merge request tooltip uses the workspace
        /// and mRepSpec, and its title link handler is hooked here and unhooked in Dispose.
        /// </summary>
        void BuildMergeRequestTooltip()
        {
            if (mShape.BranchDraw == null)
                return;

            if (!(mShape is BranchShape) &&
                !(mShape is BranchCaptionShape))
                return;

            if (!ShouldShowMergeRequest(mMergeRequestLoader))
                return;

            mMergeRequestTooltip = new MergeRequestTooltip(
                mWkInfo, mRepSpec, mMergeRequestWindowLauncher);

            mEventExceptionsCatcher.SetClickEvent(
                mMergeRequestTooltip.InfoView.TitleLink,
                OnMergeRequestTitleLinkClicked);
        }

        /// <summary>
        /// Clearing every pointer flag and cancelling pending calculation, opening and revert
        /// before closing keeps any handler from reopening the popup after the click.
        /// </summary>
        void OnMergeRequestTitleLinkClicked(object sender, RoutedEventArgs e)
        {
            mIsPointerInShape = false;
            mIsPointerInTooltip = false;
            mIsPointerOverMergeRequestIcon = false;
            mIsShowingMergeRequestContent = false;
            mDelayedCalculateTooltipActionRunner.Stop();
            mDelayedShowTooltipActionRunner.Stop();
            mDelayedRevertToLinkedTaskContentActionRunner.Stop();
            IsOpen = false;
        }

        /// <summary>
        /// True only when an extension exists and its working mode is Active; a null tracker gives
        /// false.
        /// </summary>
        static bool ShouldShowLinkedTask(IIssueTrackerExtension issueTracker)
        {
            if (issueTracker?.Extension == null)
                return false;

            return issueTracker.GetWorkingMode() == ExtensionWorkingMode.Active;
        }

        static bool ShouldShowMergeRequest(
            AsyncMergeRequestLoader mergeRequestLoader)
        {
            return mergeRequestLoader != null;
        }

        /// <summary>
        /// The popup opens at the pointer, 20 below it. The enter and exit handlers go on mContent,
        /// so the tooltip flags follow the tooltip body.
        /// </summary>
        void BuildComponents()
        {
            Placement = PlacementMode.Pointer;
            VerticalOffset = 20;

            BuildLinkedTaskTooltip();

            if (PlasticGuiConfig.Get().Configuration.MergeRequestEnabled)
                BuildMergeRequestTooltip();

            mLoadingTooltip = new LoadingTooltip();

            mContent = new ContentControl();
            Child = mContent;

            mEventExceptionsCatcher.SetPointerPressedEvent(
                mShape, OnShapePointerPressed);
            mEventExceptionsCatcher.SetPointerEnteredEvent(
                mShape, OnShapePointerEntered);
            mEventExceptionsCatcher.SetPointerExitedEvent(
                mShape, OnShapePointerExited);

            mEventExceptionsCatcher.SetPointerEnteredEvent(
                mContent, OnTooltipPointerEntered);
            mEventExceptionsCatcher.SetPointerExitedEvent(
                mContent, OnTooltipPointerExited);
        }

        /// <summary>
        /// These two flags are read by every delayed action when it fires, not when it is
        /// scheduled.
        /// </summary>
        bool mIsPointerInShape;
        bool mIsPointerInTooltip;
        bool mIsPointerOverMergeRequestIcon;
        /// <summary>
        /// Set only by hovering the icon, and cleared by the revert or a title click; it decides
        /// which slot UpdateVisibleContent shows.
        /// </summary>
        bool mIsShowingMergeRequestContent;
        /// <summary>
        /// Task slot holding the loading control, the task tooltip or null.
        /// </summary>
        Control mLinkedTaskContent;
        Control mMergeRequestContent;
        LinkedTaskTooltip mLinkedTaskTooltip;
        MergeRequestTooltip mMergeRequestTooltip;
        LoadingTooltip mLoadingTooltip;
        ContentControl mContent;
        bool mIsFillingTooltip;
        IIssueTrackerExtension mIssueTracker;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly AsyncMergeRequestLoader mMergeRequestLoader;
        readonly MergeRequestWindowLauncher mMergeRequestWindowLauncher;
        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;
        readonly DelayedActionRunner mDelayedCalculateTooltipActionRunner;
        readonly DelayedActionRunner mDelayedShowTooltipActionRunner;
        readonly DelayedActionRunner mDelayedCloseTooltipActionRunner;
        readonly DelayedActionRunner mDelayedRevertToLinkedTaskContentActionRunner;
        readonly BrExShape mShape;
    }
}
